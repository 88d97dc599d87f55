/*
 * Shows and changes three storage and USB settings on every device targeted by the resource view.
 * LoadValues starts one read task per device, and ValueForwarderDoneRead waits until every device
 * has answered. ProcessReceivedValuesFromValueForwarder then stores the raw numbers per device,
 * and InitGUI turns them into the checkbox values. When a checkbox changes, OnValueChanged asks
 * the user, then SaveValue writes to all devices. CheckSaveStatus starts DeviceBootStateCheck,
 * whose finished callback reloads the view. m_devices is set only by LoadValues and is reused by
 * saving and the boot check.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using MivoTra.VideoSystems.RcppNet.Abstractions;

using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmMWExtConf : DynControlManager<object>
    {
        /// <summary>
        /// Keys of the slave controls. GetKey returns one of them in OnValueChanged to pick the
        /// setting being changed.
        /// </summary>
        public class CIDs
        {
            public const string SSDWriteProtectionMode = "SSDWriteProtectionMode";
            public const string SSDEncryptionMode      = "SSDEncryptionMode";
            public const string USBMode                = "USBMode";
            public const string StatusLabel            = "StatusLabel";
        }

        #region DeviceValueCollection

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection> { }
        /// <summary>
        /// Raw per-device numbers filled by ProcessReceivedValuesFromValueForwarder. A value the
        /// device did not return stays 0.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public uint SSDCapabilities { get; set; }
            public uint SSDWriteProtectionMode { get; set; }
            public uint SSDEncryptionMode { get; set; }
            public uint USBMode { get; set; }
        }
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        #endregion

        private static ClassInfo m_classInfo;
        public CmMWExtConf()
        {
            m_control = new object();
            m_deviceBootStateCheck = new DeviceBootStateCheck(this);
            // The callback is ignored while frozen. On success it shows the finished text and
            // reloads the view, which runs LoadValues again with the post-reboot values.
            m_deviceBootStateCheck.finished = (successful) =>
            {
                if (m_freeze == true)
                {
                    return;
                }
                if (successful)
                {
                    GetSlave(CIDs.StatusLabel).ValueString = tr("Finished");
                    ParentControl.Info.IDynParentControl.IResourceView.Reload();
                }
            };
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            string controlName = GetKey(iDynControl);
            // The change is written explicitly below, or thrown away by a reload, so both change
            // flags are cleared before the user is asked.
            iDynControl.IsValueChanged = false;
            IsValueChanged = false;
            m_statusLabelTestOnSave = tr("Device(s) rebooting...");

            string msg = "";
            OpCode opCode = RcppOpCodes.NONE;
            bool val = GuardedConvert.ToBoolean(iDynControl.ValueString);
            string deviceRebootMsg = tr("Changing this setting requires device reboot.");
            switch (controlName)
            {
                case CIDs.SSDWriteProtectionMode:
                    msg = tr("Do you want to change Extended (Security) configuration mode?") + "\n" + deviceRebootMsg;
                    opCode = RcppOpCodes.SSD_WRITE_PROTECTION_MODE_w;
                    // The write-protection checkbox is shown inverted: a device mode of 0 displays
                    // "True". Unchecking it gives ValueString "False", so val is false, and the
                    // inversion writes true.
                    val = !val;
                    break;
                case CIDs.SSDEncryptionMode:
                    msg = tr("Do you want to change storage encryption?\nDevice needs to reboot and applying of this setting will take several minutes.");
                    m_statusLabelTestOnSave = tr("Changin SSD encryption will take several minutes.\nPlease do not turn off the device.");
                    opCode = RcppOpCodes.SSD_ENCRYPTION_MODE_w;
                    break;
                case CIDs.USBMode:
                    msg = tr("Do you want to enable/disable USB?") + "\n" + deviceRebootMsg;
                    opCode = RcppOpCodes.USB_MODE_w;
                    break;
            }
            // On Yes, all three controls are locked until the reload, so a second change cannot
            // start while devices reboot. On No, the reload puts the controls back to the device
            // values.
            if (TopMostMessageBox.Show(msg, tr("Warning"),
                System.Windows.Forms.MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                GetSlave(CIDs.SSDWriteProtectionMode).AlwaysDisabled = true;
                GetSlave(CIDs.SSDEncryptionMode).AlwaysDisabled = true;
                GetSlave(CIDs.USBMode).AlwaysDisabled = true;

                SaveValue(opCode, val);
            }
            else
            {
                // Load values if user decline the save.
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmMWExtConf();
        }

        [ExcludeFromCodeCoverage]
        public static IDynControl CreateDynControlParams()
        {
            return new CmMWExtConf();
        }

        /// <summary>
        /// Builds the class info once and caches it in a static. The desktop and web factories both
        /// create a new CmMWExtConf.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName(nameof(CmMWExtConf));
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            // Without target devices it returns before Reset, so the current values and m_devices
            // are kept.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            Reset();

            m_receiveError = false;
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            // BeginLoad and EndLoad bracket the task creation. Each ValueForwarderLoadTask calls
            // ValueForwarderDoneRead once for its device.
            BeginLoad(1);

            var forwarderValues = new List<ForwarderValue>()
                {
                    // SMW-- modes 
                    new ForwarderValue(RcppOpCodes.SSD_CAPABILITIES, 0, 1, 5000),
                    new ForwarderValue(RcppOpCodes.SSD_WRITE_PROTECTION_MODE_r, 0, 1, 5000),
                    new ForwarderValue(RcppOpCodes.SSD_ENCRYPTION_MODE_r, 0, 1, 5000),
                    new ForwarderValue(RcppOpCodes.USB_MODE_r, 0, 1, 5000),
                };

            foreach (var device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, forwarderValues, ValueForwarderDoneRead);
            }

            EndLoad();
        }

        /// <summary>
        /// Needs m_devices from an earlier LoadValues. With an empty list no write is sent, and the
        /// request count stays zero.
        /// </summary>
        void SaveValue(OpCode opcode, bool val)
        {
            // The count must be reset before the loop adds one request per device. CheckSaveStatus
            // compares it with SavedCount to know when every device has acknowledged.
            BeginSave(); // Must do this first to count how many request to save
            foreach (var device in m_devices)
            {
                m_requestCount++;
                device.WriteDeviceValue(opcode, 0, val, GetValueOptions(null));
            }
            EndSave();
        }

        /// <summary>
        /// Also stops any running boot check, so a wait begun before a reload cannot reload the
        /// view again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
            m_deviceBootStateCheck.Stop();
        }

        public override void Freeze(bool on)
        {
            // Stopping the boot check here, together with the m_freeze test in the finished
            // callback, keeps a frozen panel from reloading.
            base.Freeze(on);
            m_freeze = on;
            if (m_freeze)
            {
                m_deviceBootStateCheck.Stop();
            }
        }

        /// <summary>A boot check still running ends with the page, whose status label and view it would use.</summary>
        public override void Dispose()
        {
            m_deviceBootStateCheck.Stop();
            base.Dispose();
        }

        void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // Responses that arrive while frozen are dropped without being counted.
            if (State == ControlState.Freeze)
            {
                return;
            }
            AddErrorMessages(args);
            foreach (var v in args.Values)
            {
                if (v.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                    m_receiveError = true;
                }
            }
            ReceivedCount++;
            // Values are processed only after the last device answers. With three devices, the
            // third call makes ReceivedCount equal RequestCount. Any receive error shows the group
            // error message instead of values.
            if (ReceivedCount == RequestCount)
            {
                bool hasError = m_receiveError;
                foreach (var device_ in m_devices)
                {
                    if (hasError)
                    {
                        break;
                    }
                    foreach (var v in args.Values)
                    {
                        if (v.Value.RcpPlusValueStatus.ReceiveError > 0)
                        {
                            ReadWriteError = true;
                            hasError = true;
                            break;
                        }
                    }
                }
                if (hasError)
                {
                    SetErrorMessageInGroup(ParentControl);
                }
                else
                {
                    ProcessReceivedValuesFromValueForwarder();
                }
            }
        }

        protected override void CheckSaveStatus()
        {
            // This runs only when no write failed and every write was acknowledged. It shows the
            // status text chosen in OnValueChanged and waits for all devices to come back after
            // reboot.
            if (!ReadWriteError && SavedCount == RequestCount)
            {
                GetSlave(CIDs.StatusLabel).ValueString = m_statusLabelTestOnSave;
                m_deviceBootStateCheck.Start(m_devices);
            }
        }

        private void ProcessReceivedValuesFromValueForwarder(bool knocker = false)
        {
            foreach (var device in m_devices)
            {
                // Each device gets its own collection entry. A null GetDeviceValue leaves the
                // property at 0.
                var values = m_deviceValueCollection.CreateAddValueCollection(device);
                RcpPlusValue rvalue;

                rvalue = device.GetDeviceValue((ushort)0xE226);
                if (rvalue != null) values.SSDCapabilities = rvalue.GetUInt32();
                rvalue = device.GetDeviceValue((ushort)0xE227);
                if (rvalue != null) values.SSDWriteProtectionMode = rvalue.GetUInt32();
                rvalue = device.GetDeviceValue((ushort)0xE228);
                if (rvalue != null) values.SSDEncryptionMode = rvalue.GetUInt32();
                rvalue = device.GetDeviceValue((ushort)0xE229);
                if (rvalue != null) values.USBMode = rvalue.GetUInt32();
            }
            InitGUI();
        }

        /// <summary>
        /// Each control gets one value per device. With mixed values across devices, the control
        /// reports MultipleValue and shows no single value.
        /// </summary>
        void InitGUI()
        {
            // Check multiple values, we can only use one value on each of these in the UI
            bool disable;

            foreach (var values in m_deviceValueCollection.Values)
            {
                GetSlave(CIDs.SSDWriteProtectionMode).AddValue("", values.SSDWriteProtectionMode == 0 ? "True" : "False");
                GetSlave(CIDs.SSDEncryptionMode).AddValue("",      values.SSDEncryptionMode      == 0 ? "False" : "True");
                GetSlave(CIDs.USBMode).AddValue("",                values.USBMode                == 0 ? "False" : "True");
            }

            // Encryption and USB can be changed only when every device shows write protection
            // "True", meaning a raw mode of 0. Modes 0 and 1 on two devices give MultipleValue, so
            // both controls are disabled.
            disable = GetSlave(CIDs.SSDWriteProtectionMode).MultipleValue ||
                      GetSlave(CIDs.SSDWriteProtectionMode).ValueString == "False";
            GetSlave(CIDs.SSDEncryptionMode).AlwaysDisabled = disable;
            GetSlave(CIDs.USBMode).AlwaysDisabled           = disable;

            // This is sent last, so listeners see the controls already filled and enabled or
            // disabled.
            SendEventValueReceived();
        }

        /// <summary>
        /// Translates text using the class name as the context.
        /// </summary>
        static string tr(string text)
        {
            return Britetec.Translator.Translate(nameof(CmMWExtConf), text);
        }

        DeviceBootStateCheck m_deviceBootStateCheck;
        List<IDevice> m_devices;
        /// <summary>
        /// Set when any device's read in the current load reports a receive error.
        /// </summary>
        bool m_receiveError;
        /// <summary>
        /// Set by OnValueChanged for the chosen setting. CheckSaveStatus shows it in the status
        /// label once all writes are saved.
        /// </summary>
        string m_statusLabelTestOnSave = "";
        /// <summary>
        /// Mirrors the last Freeze call, for the boot-check callback, which does not read State.
        /// </summary>
        bool m_freeze;
    }
}
