using System;
using System.Collections.Generic;


namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {

        private void HK_1A6584B1527610BDA81BC668528A3584873418FB__OnGuiAction()
        {
            // The telnet port itself carries the on/off state: a positive port means on and 0
            // means off, which is how the value-received handler below turns it back into the
            // checkbox.
            if (GetBool(CID))
            {
                // Telnet port = 8022 + cluster id
                Set(8022 + int.Parse(GetDevVal("$device", "cluster_id").ToString()), new string[] { "CONF_TELNET_PORT" });
            }
            else
            {
                Set(0, new string[] { "CONF_TELNET_PORT" });
            }
            // Marked changed in both branches so that switching off, which writes 0, is also sent
            // on save.
            SetChanged(true, new string[] { "CONF_TELNET_PORT" });

            Enable(true, new string[] { "$buttonset" });
        }

        private void HK_2F621EDEA2E6004DCEC93E7A9F02F7D1460F9BCA__OnValuesReceivedCtrl()
        {
            // When a multi-selection has differing ports, the field is shown as mixed and the
            // checkbox is left as it was.
            if (MultipleValue("CONF_TELNET_PORT"))
            {
                SetMultipleValue(new string[] { "CONF_TELNET_PORT" });
            }
            else
            {
                // Any positive port ticks the checkbox, so 8022 and 8099 both read as on, and 0
                // reads as off.
                if (GetInt("CONF_TELNET_PORT") > 0)
                {
                    Set(true, new string[] { "/Network/Access/Port/Telnet" });
                }
                else
                {
                    Set(false, new string[] { "/Network/Access/Port/Telnet" });
                }
            }
        }

        private void HK_60CA66A4F193104C097AF5E512E93F327D57F69B__OnValuesReceivedCtrl()
        {
            // Codes 0 to 3 each map to a status sentence; any other code leaves the previous
            // Status text in place.
            switch (ConvertToInt32(GetByte("SERVER_STATUS", 0)))
            {
                case 0:
                    Set(tr("Master server"), new string[] { "Status" });
                    break;
                case 1:
                    Set(tr("Failover server trying to connect to master server."), new string[] { "Status" });
                    break;
                case 2:
                    Set(tr("Failover server connected to master server."), new string[] { "Status" });
                    break;
                case 3:
                    Set(tr("Failover server is currently active because no connection to the master server could be established."), new string[] { "Status" });
                    break;

            }
            // SERVER_STATUS is requested again on every receipt, with 3000 passed along, so the
            // text can follow later status changes.
            Reload(3000, new string[] { "SERVER_STATUS" });
        }

        private void HK_99CFED30ABF13C8AE548F0D48A1D1E2CAA4A4BFC__OnValuesSaved()
        {
            // VC_RELOAD_DATABASE is only marked changed by the master-server GUI actions below, so
            // the reconnect happens only after a save that included such a change.
            if( Changed (new string[] { "VC_RELOAD_DATABASE" }))
            {
                // The flag is cleared before reconnecting, so the next save does not reconnect
                // again unless the user changes these settings again.
                SetChanged(false, new string[] { "VC_RELOAD_DATABASE" });
                ReconnectRootServer();
            }
        }

        private void HK_A09783227BB55E0EECF03C1BEA2B347D833664D0__OnValuesReceived()
        {
            // Only RecordingMode 0 disables the sanity check period; every other mode enables it.
            if (ConvertToInt32(Get("RecordingMode"))== 0)
            {
                Enable(false, new string[] { "SanityCheckPeriod" });
            }
            else
            {
                Enable(true, new string[] { "SanityCheckPeriod" });
            }
        }

        private void HK_AB8F08FF46FDB353F5C860B46E4324CDB74CFF58__OnValuesReceivedCtrl()
        {
            // The label shows only for the exact value 65535 and is hidden for any other
            // MinTlsVersion.
            Visible(GetInt("MinTlsVersion") == 65535, new string[] { "MinTlsVersionLabel" });
        }

        private void HK_FEA68403DD03AE5B5FC668D198B3109B23E5212D__OnLoad()
        {
            // Address and password are editable only while the Enabled checkbox is ticked.
            bool enabled = GetBool("Enabled");
            Enable(enabled, new string[] { "Master/Address", "Master/Password" });
        }

        private void HK_4EAD866EA22F3B40FB4865CA971175E6C78F55D3__OnValuesReceivedCtrl()
        {
            bool enabled = Get("Master/Address") != "0.0.0.0";
            Set(enabled, new string[] { "Enabled" });
            Enable(enabled, new string[] { "Master/Address", "Master/Password" });
        }

        private void HK_73103368D431F4292C39048940852AAC82FBE6CA__OnGuiAction()
        {
            // CID names the control that raised the action; its value becomes the new on/off
            // state.
            bool enabled = GetBool(CID);
            Enable(enabled, new string[] { "Master/Address", "Master/Password" });

            if (!enabled)
            {
                // Set failover, if disabled
                Set("0.0.0.0", new string[] { "Master/Address" });
                SetByKey("", "Value", new string[] { "Master/Password" });
            }
            // VC_RELOAD_DATABASE is marked so the after-save handler reconnects once the new
            // master setting is stored.
            SetChanged(true, new string[] { "Master/Address", "VC_RELOAD_DATABASE" });
            Enable(true, new string[] { "$buttonset" });
        }

        private void HK_18CDB7DA869FCABEF3E71D2C0EED774CBE5514AE__OnLoad()
        {
            // The address popup list is filtered by the system value "$dbserver".
            SetAttribute(GetSysVal("$dbserver"), "popuplistfilter",new string[] { "Master/Address" });
        }

        private void HK_B1FE8BA1996E6E4D55D2A6706D401EAF3DB71CC0__OnGuiAction()
        {
            // A change here also makes the after-save handler reconnect.
            SetChanged(true, new string[] { "VC_RELOAD_DATABASE" });
            Enable(true, new string[] { "$buttonset" });
        }

        private void HK_61F028FB925AF2A4618095DA1C74EEBA9B22B84B__OnSave()
        {

            // The master address may not equal this device's own "$device_url_id"; if it does, a
            // warning is shown and the save is stopped.
            if (Get("Master/Address") == GetSysVal("$device_url_id"))
            {
                ShowDialog("MessageBox", new object[] { tr("IP address belongs to failover server.\n\nEnter valid master server IP address."), tr("Warning"), "OK", "Exclamation" });
                Abort("SAVE");
            }
        }

        private void HK_0791DDBE7D4927BB86268D4446EECD6704C6AF59__OnGuiAction()
        {
            // Value is the newly entered log retention. A value below the recording maximum, for
            // example 30 against 60, only triggers a warning, and the save button is still
            // enabled.
            if (ConvertToInt32(Value) < ConvertToInt32(Get("CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS")))
            {
                ShowDialog("MessageBox", new object[] { tr("Retention time of the logging is less than retention time for recordings.\n\nLogs will not be retained as long as the corresponding recordings."), tr("Warning"), "OK", "Warning" });
            }
            Enable(true, new string[] { "$buttonset" });
        }

        private void HK_5035B0674E5A47A67B2DF15493D49375F3354F3D__OnValuesReceived()
        {
            // On receipt, a log retention below the recording maximum is raised to it, so 30 with
            // a maximum of 60 becomes 60, while equal or larger values stay unchanged.
            if ( ConvertToInt32 ( Get("RetentionTime")) < ConvertToInt32(Get("CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS")) )
            {
                Set(Get("CTRL_MAXIMUM_OF_MN_RETENTION_TIME_DAYS"), new string[] {"RetentionTime" });
            }  
        }

        private void HK_DB7CE92121C6860D536AA7D74DB59FBE3AD294CE__OnLoad()
        {
            // The warning line stays hidden and the checkbox stays disabled until certificate
            // counts arrive in the value-received handler.
            Visible(false, new string[] { "InfoLine" });
            Enable(false, new string[] { "Enabled" });
        }

        private void HK_DD49B1950C447D279535C20EB72B97A585C42CFF__OnValuesReceived()
        {
            bool enableEncryption = true;
            string encryptionWarningMessage = string.Empty;
            int certCount;
            // A count that does not parse counts the same as zero: either way encryption stays off
            // and a line is added to the message.
            if (!int.TryParse(Get("../Certificates/TableCertificates", "count"), out certCount) || certCount == 0)
            {
                enableEncryption = false;
                // The first message ends in a line break, so when both tables are empty the two
                // warnings appear on separate lines.
                encryptionWarningMessage += tr("Recording encryption cannot be enabled without certificate!\r\n");
            }
            int backupCertCount;
            if (!int.TryParse(Get("../Backup/TableCertificates", "count"), out backupCertCount) || backupCertCount == 0)
            {
                enableEncryption = false;
                encryptionWarningMessage += tr("Recording encryption cannot be enabled without redundancy key!");
            }
            // The checkbox is enabled only when both tables have at least one entry; the info line
            // is shown exactly when it stays disabled.
            Enable(enableEncryption, new string[] { "Enabled" });
            SetAttribute(encryptionWarningMessage, "msg", new string[] { "InfoLine" });
            Visible(!enableEncryption, new string[] { "InfoLine" });
        }

        private void HK_0B966B9D048A79AB0FAA29E6E4D8A719A5C38CFB__OnGuiAction()
        {
            // Answering No reloads the whole page, which drops the pending encryption change; Yes
            // only enables saving.
            if (ShowDialog("MessageBox", new object[] { tr("The change of global encryption configuration will affect all supported cameras in system. Do you want to continue?"),
                tr("Question"), "YesNo", "Question" }) == System.Windows.Forms.DialogResult.No)
            {
                Reload(new string[] { "PAGE" });
            }
            else
            {
                Enable(true, new string[] { "$buttonset" });
            }
        }

        private void HK_5CB8061CED1272A29F8B86A0A30366196F687593__OnGuiAction()
        {
            // The logbook export page is opened under the device's own HTTP base address.
            OpenInBrowser(GetSysVal("$device_http_url") + "/monitoringsite/index.html#/export_logbook");
        }

        private void HK_925B39AC71B56121D53A14762A793414F5ED681D__OnValuesReceived()
        {
            SetAttribute(tr("Extensive logging requires considerable CPU power and HDD capacity.\n\nDo not use extensive logging in continuous operation."), "msg", new string[] { "INFO" });
        }

        private void HK_5DBA77D6A5AD4FAC0F92C86D869F1C90054D5089__OnGuiAction()
        {
            // Both the address and the control that raised the action are marked changed, so the
            // pair is saved together.
            SetChanged(true, new string[] { "IP1" });
            SetChanged(true, new string[] { CID });
            Enable(true, new string[] { "$buttonset" });
        }

        private void HK_7196DAB7AAACDB490A96DA068AF39A0B5A10DF25__OnGuiAction()
        {
            // Same as the IP1 handler, but for the second address.
            SetChanged(true, new string[] { "IP2" });
            SetChanged(true, new string[] { CID });
            Enable(true, new string[] { "$buttonset" });
        }

        private void HK_BD1C2C9C4D5C257B34B2528E972C4EE2A707176C__OnSave()
        {
            // All four local addresses are checked, while the ports on the other side count only
            // where they exist, so pages with fewer ports still work.
            bool ipChanged = Changed(new string[] { "IP1" })
                || Changed(new string[] { "IP2" })
                || Changed(new string[] { "IP3" })
                || Changed(new string[] { "IP4" });

            bool ipChangedCB = (Exists(new string[] { "../ISCSI_PORTS_CB/IP1" }) && Changed(new string[] { "../ISCSI_PORTS_CB/IP1" }))
                || (Exists(new string[] { "../ISCSI_PORTS_CB/IP2" }) && Changed(new string[] { "../ISCSI_PORTS_CB/IP2" }))
                || (Exists(new string[] { "../ISCSI_PORTS_CB/IP3" }) && Changed(new string[] { "../ISCSI_PORTS_CB/IP3" }))
                || (Exists(new string[] { "../ISCSI_PORTS_CB/IP4" }) && Changed(new string[] { "../ISCSI_PORTS_CB/IP4" }));

            if (ipChanged || ipChangedCB)
            {
                // Changing any one iSCSI address triggers one confirmation for the whole save.
                if (ShowDialog("MessageBox", new object[] { tr("Changing an iSCSI IP address that is in use may cause disruption and loss of recordings.\n\nFor every iSCSI port which is associated to a VRM and where the master or alternate IP address was changed, complete the following actions:\n\n1. Write the affected master iSCSI and a management IP address down.\n2. Remove and add again the iSCSI storage.\n3. If recording preference mode failover is used, ensure that the recording preferences of all devices which should record on the iSCSI storage are updated correctly.\n\nDo you really want to continue?"),
                    tr("Warning"), "YesNo", "Warning" }) == System.Windows.Forms.DialogResult.No)
                {
                    // On No, only the side that changed has its address and MaxSpeed flags
                    // cleared. The MaxSpeed flags are marked changed by the save handlers here, so
                    // they are reset together with the addresses.
                    if (ipChanged)
                    {
                        SetChanged(false, new string[] { "IP1", "IP2", "IP3", "IP4", "MaxSpeed1", "MaxSpeed2", "MaxSpeed3", "MaxSpeed4" });
                    }

                    if (ipChangedCB)
                    {
                        SetChanged(false, new string[] { "../ISCSI_PORTS_CB/IP1", "../ISCSI_PORTS_CB/IP2", "../ISCSI_PORTS_CB/IP3", "../ISCSI_PORTS_CB/IP4",
                            "../ISCSI_PORTS_CB/MaxSpeed1", "../ISCSI_PORTS_CB/MaxSpeed2", "../ISCSI_PORTS_CB/MaxSpeed3", "../ISCSI_PORTS_CB/MaxSpeed4" });
                    }

                    // The save buttons are disabled and the save is aborted, so the edited values
                    // stay on screen but nothing is sent until the user edits again.
                    Enable(false, new string[] { "$buttonset" });
                    Abort("SAVE");
                }
            }
        }

        private void HK_9D5466FF73116018B43CCBBDA60996ABF473AD87__OnGuiAction()
        {
            // Value is the checkbox state, so the flag is true when streaming is switched off; it
            // then becomes the "readonly" attribute for the address, port and encryption fields.
            bool enabled = !ConvertToBool(Value);

            if (!enabled)
            {
                Set(GetResponse("M_ADDRESS_I32"), new string[] { "M_ADDRESS_I32" });
            }
            else
            {
                Set("0.0.0.0", new string[] { "M_ADDRESS_I32" });
                Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I32" });
            }

            // The checkbox is not marked changed; the address and encryption values carry the
            // on/off state into the save.
            SetChanged(false, new string[] { "ENABLE_STREAMING_I32" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I32", "M_PORT_I32", "CONF_VIDEO_ENC_STREAMING_I32" });
            Enable(true, new string[] { "$buttonset" });
        }
        private void HK_8DECDA4F19187298F7707FBA54698B8D80BFE667__OnValuesReceived()
        {
            // With mixed addresses across a multi-selection, the checkbox and read-only state are
            // left as they were.
            if (MultipleValue("M_ADDRESS_I31"))
                return;

            bool enabled = Get("M_ADDRESS_I31") == "0.0.0.0";

            Set(!enabled, new string[] { "ENABLE_STREAMING_I31" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I31", "M_PORT_I31", "CONF_VIDEO_ENC_STREAMING_I31" });
        }

        private void HK_E4B18DFFDA7A8E6D8D8FA4B9222942D6EC04C1F5__OnGuiAction()
        {
            // Same on/off logic as the I32 handler, applied to the I31 stream values.
            bool enabled = !ConvertToBool(Value);

            if (!enabled)
            {
                Set(GetResponse("M_ADDRESS_I31"), new string[] { "M_ADDRESS_I31" });
            }
            else
            {
                Set("0.0.0.0", new string[] { "M_ADDRESS_I31" });
                Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I31" });
            }

            SetChanged(false, new string[] { "ENABLE_STREAMING_I31" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I31", "M_PORT_I31", "CONF_VIDEO_ENC_STREAMING_I31" });
            Enable(true, new string[] { "$buttonset" });
        }
        private void HK_E3CF53B69C63A454133B384AD25BE565E62293FD__OnValuesReceived()
        {
            // Same receipt logic as for I31, applied to the I32 stream.
            if (MultipleValue("M_ADDRESS_I32"))
                return;

            bool enabled = Get("M_ADDRESS_I32") == "0.0.0.0";

            Set(!enabled, new string[] { "ENABLE_STREAMING_I32" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I32", "M_PORT_I32", "CONF_VIDEO_ENC_STREAMING_I32" });
        }


        private void HK_563A0A2EDB729711DEA99E97DBC82036878C4267__OnGuiAction()
        {
            // Same on/off logic as the I32 handler, applied to the I30 stream values.
            bool enabled = !ConvertToBool(Value);

            if (!enabled)
            {
                Set(GetResponse("M_ADDRESS_I30"), new string[] { "M_ADDRESS_I30" });
            }
            else
            {
                Set("0.0.0.0", new string[] { "M_ADDRESS_I30" });
                Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I30" });
            }

            SetChanged(false, new string[] { "ENABLE_STREAMING_I30" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I30", "M_PORT_I30", "CONF_VIDEO_ENC_STREAMING_I30" });
            Enable(true, new string[] { "$buttonset" });
        }
        private void HK_8B4070D1E8A5BCABF82B3ADA2CDC7591B250A736__OnValuesReceived()
        {
            // Same receipt logic as for I31, applied to the I30 stream.
            if (MultipleValue("M_ADDRESS_I30"))
                return;

            bool enabled = Get("M_ADDRESS_I30") == "0.0.0.0";

            Set(!enabled, new string[] { "ENABLE_STREAMING_I30" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I30", "M_PORT_I30", "CONF_VIDEO_ENC_STREAMING_I30" });
        }

        private void HK_7F76CA7A9C3D5B49ED0AE306F8998154E7ED8841__OnGuiAction()
        {
            // Same on/off logic as the I32 handler, applied to the I29 stream values.
            bool enabled = !ConvertToBool(Value);

            if (!enabled)
            {
                Set(GetResponse("M_ADDRESS_I29"), new string[] { "M_ADDRESS_I29" });
            }
            else
            {
                Set("0.0.0.0", new string[] { "M_ADDRESS_I29"});
                Set(false, new string[] { "CONF_VIDEO_ENC_STREAMING_I29"});
            }

            SetChanged(false, new string[] { "ENABLE_STREAMING_I29" });

            SetAttribute(enabled.ToString(), "readonly", new string[] { "M_ADDRESS_I29", "M_PORT_I29", "CONF_VIDEO_ENC_STREAMING_I29"});
            Enable(true, new string[] { "$buttonset" });
        }
        private void HK_D9E38E7FA90D7A19A810D1BB4EB89849AD9DDF68__OnValuesReceived(Status status)
        {
            // Each speed choice list is filled from its matching Speeds value. Ports 1 and 2 are
            // always mapped; ports 3 and 4 only where their Speeds value exists.
            SetValueMap(Get("Speeds1"), new string[]{"Speed1"});

            SetValueMap(Get("Speeds2"), new string[]{"Speed2"});

            if (Exists(new string[] { "Speeds3" }))
            {
                SetValueMap(Get("Speeds3"), new string[] { "Speed3" });
            }

            if (Exists(new string[] { "Speeds4" }))
            {
                SetValueMap(Get("Speeds4"), new string[] { "Speed4" });
            }

            // With auto configuration on, the speed choice is locked. This handler only disables;
            // it does not enable any control.
            if (GetBool("AutoConfig1"))
            {
                Enable(false, new string[] { "Speed1" });
            }

            if (GetBool("AutoConfig2"))
            {
                Enable(false, new string[] { "Speed2" });
            }

            // Existence is checked first, so ports 3 and 4 are read only on devices that have
            // them.
            if (Exists(new string[] { "AutoConfig3" }))
            {
                if (GetBool("AutoConfig3"))
                {
                    Enable(false, new string[] { "Speed3" });
                }
            }

            if (Exists(new string[] { "AutoConfig4" }))
            {
                if (GetBool("AutoConfig4"))
                {
                    Enable(false, new string[] { "Speed4" });
                }
            }
        }

        private void HK_53B9A87A444E4B3F3AF7845C8F852953717F9584__OnSave()
        {
            // MaxSpeed1 is forced to changed on every save so it is always sent with the page.
            SetChanged(true, new string[] { "MaxSpeed1" });
        }
        private void HK_D782F9FF440E59D718882408A151DCE8A6BC1EBF__OnSave()
        {
            SetChanged(true, new string[] { "MaxSpeed2" });
        }
        private void HK_BE532FD104745CE5E4DB88CC35494148DF58DFA0__OnSave()
        {
            SetChanged(true, new string[] { "MaxSpeed3" });
        }
        private void HK_390E5B44DB9D997388FB9E4E420C496CF6039846__OnSave()
        {
            SetChanged(true, new string[] { "MaxSpeed4" });
        }


        /// <summary>
        /// Management addresses of both sides are checked across ports 1 and 2. Each new address is
        /// compared with all earlier ones, and CA is also compared with CB at the same index.
        /// </summary>
        private void HK_6FCE2D7CBD063D574627440C6C9EBEEC85982AAB__OnSave()
        {
            List<string> ipList = new List<string>();
            bool ipExist = false;

            // maximum of network ports is 2
            for (int i = 1; i <= 2; i++)
            {
                String netPortOne = Get("../MGMT_PORTS_CA/IP" + i);
                String netPortTwo = Get("../MGMT_PORTS_CB/IP" + i);

                foreach (String item in ipList)
                {
                    if (item != "0.0.0.0")
                    {
                        if (item == netPortOne || item==netPortTwo)
                        {
                            ipExist = true;
                            break;
                        }
                    }

                }

                if (netPortOne != "0.0.0.0")
                {
                    if (netPortOne == netPortTwo)
                    {
                        ipExist = true;
                    }
                }

                // Stops at the first collision; later ports are not checked.
                if (ipExist)
                    break;

                ipList.Add(netPortOne);
                ipList.Add(netPortTwo);
            }

            if (ipExist)
            {
                ShowDialog("MessageBox", new object[] { tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning" });
                Abort("SAVE");                
            }
        }

        /// <summary>
        /// Same check as for the management ports, but over the four iSCSI ports of both sides.
        /// </summary>
        private void HK_76113814529EC19A4B0EA4166339907AC60936A6__OnSave()
        {
            List<string> ipList = new List<string>();
            bool ipExist = false;

            // maximum of network ports is 4
            for (int i = 1; i <= 4; i++)
            {
                String netPortOne = Get("../ISCSI_PORTS_CA/IP" + i);
                String netPortTwo = Get("../ISCSI_PORTS_CB/IP" + i);

                // If either side's address for this index is missing or empty, the index is
                // skipped and neither address is remembered, so a device with fewer ports passes.
                if (String.IsNullOrEmpty (netPortOne) || String.IsNullOrEmpty(netPortTwo))
                {
                    continue;
                }

                foreach (String item in ipList)
                {
                    if (item != "0.0.0.0")
                    {
                        if (item == netPortOne || item == netPortTwo)
                        {
                            ipExist = true;
                            break;
                        }
                    }

                }

                if (netPortOne != "0.0.0.0")
                {
                    if (netPortOne == netPortTwo)
                    {
                        ipExist = true;
                    }
                }


                if (ipExist)
                    break;

                ipList.Add(netPortOne);
                ipList.Add(netPortTwo);
            }

            if (ipExist)
            {
                ShowDialog("MessageBox", new object[] { tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning" });
                Abort("SAVE");                
            }
        }

        /// <summary>
        /// Single-side variant that compares only CA's two management addresses with each other.
        /// </summary>
        private void HK_B5E44A9E76B77AAD40E8DA66BB48ACD6B5CDB6F7__OnSave()
        {
            List<string> ipList = new List<string>();
            bool ipExist = false;

            // maximum of network ports is 2
            for (int i = 1; i <= 2; i++)
            {
                String netPortOne = Get("../MGMT_PORTS_CA/IP" + i);

                foreach (String item in ipList)
                {
                    if (item != "0.0.0.0")
                    {
                        if (item == netPortOne)
                        {
                            ipExist = true;
                            break;
                        }
                    }
                }

                if (ipExist)
                    break;

                ipList.Add(netPortOne);
            }

            if (ipExist)
            {
                ShowDialog("MessageBox", new object[] { tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning" });
                Abort("SAVE");                
            }
        }

        /// <summary>
        /// Single-side variant that compares only CA's four iSCSI addresses with each other.
        /// </summary>
        private void HK_12C187AFBEF3425BE9134083440C87FC2C10CC6E__OnSave()
        {
            List<string> ipList = new List<string>();
            bool ipExist = false;

            // maximum of network ports is 4
            for (int i = 1; i <= 4; i++)
            {
                String netPortOne = Get("../ISCSI_PORTS_CA/IP" + i);

                foreach (String item in ipList)
                {
                    if (item != "0.0.0.0")
                    {
                        if (item == netPortOne)
                        {
                            ipExist = true;
                            break;
                        }
                    }
                }

                if (ipExist)
                    break;

                ipList.Add(netPortOne);
            }

            if (ipExist)
            {
                ShowDialog("MessageBox", new object[] { tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning" });
                Abort("SAVE");                
            }
        }

        private void HK_56803F0D76296E2AE669C4A47943F9722DEABC1C__OnSave()
        {
            // check if mgmt Ports CA and CB IPs are equal
            bool ipsEqual = false;
            String netPortOne = Get("../MGMT_PORTS_CA/IP1");
            String netPortTwo = Get("../MGMT_PORTS_CB/IP1");

            if (netPortOne != "0.0.0.0" || netPortTwo != "0.0.0.0")
            {
                ipsEqual = (netPortOne == netPortTwo);
            }

            if (ipsEqual)
            {
                ShowDialog("MessageBox", new object[] { tr("Duplicate IP-Adresses are not allowed."), tr("Warning"), "OK", "Warning" });
                Abort("SAVE");
                return;
            }
        }

        private void HK_32E6D8C59CF39A65F85CB63D2D9E9007EFAF5088__OnValuesSaved()
        {
            // The device selection list is reloaded after saving so it reflects the stored values.
            Reload(new string[] { "SEL_DEVICES", });
        }

        private void HK_1FB5CD25B9A511BEB017BEB99272E95DBFADC414__OnValuesSaved()
        {
            // Same reload of the device selection after this page's save.
            Reload(new string[] { "SEL_DEVICES", });
        }
   }
}
