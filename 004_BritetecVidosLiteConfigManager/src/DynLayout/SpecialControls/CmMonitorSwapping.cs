/*
 * Lets an operator choose which monitor each decoder video output drives and keeps the choices
 * swapped rather than duplicated. LoadValues clears state, takes the first target device, sets
 * MonitorCount from its type and starts a forwarder read whose reply arrives in
 * ValueForwarderDoneRead. On an error-free first reply, ProcessReceivedValuesFromValueForwarder
 * stores the device's byte array, and InitGUI builds a 1..MonitorCount value map, fills the
 * per-output controls and mirrors them into MonitorOrder. Each Monitor edit goes through
 * OnValueChanged to SwapMonitor, and SaveValues writes the Monitor controls back as one byte per
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using MivoTra.VideoSystems.RcppNet.Abstractions;
 

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmMonitorSwapping : DynControlManager<object>
    {
        /// <summary>
        /// Name parts composed with an output number to address the per-output slave controls;
        /// InitGUI and the helpers use the same strings as literals.
        /// </summary>
        public class CIDs
        {
            public const string Output = "Output";
            public const string Monitor = "Monitor";

        }
        // not possible to set special type in LCD Planner Shell, that why IDynControl must returned for test.
        protected static ClassInfo m_classInfo;

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            /// <summary>
            /// Serves both as the number of outputs and as the number of selectable monitors; zero
            /// after Clear, so every loop over outputs does nothing until LoadValues sets it.
            /// </summary>
            public int MonitorCount;

            /// <summary>
            /// Maps the 1-based output number to the monitor its control shows. SwapMonitor reads
            /// the previous monitor from here, so it must be rebuilt after every change to the
            /// Monitor controls.
            /// </summary>
            public Dictionary<int, int> MonitorOrder = new Dictionary<int,int>();

            public override void Clear()
            {
                base.Clear();
                MonitorCount = 0;
                MonitorOrder.Clear();
            }
        }

        public class ValueCollection : ValueCollectionBase
        {
            /// <summary>
            /// One byte per output in output order, as read from the device; InitGUI applies it
            /// only when its length equals MonitorCount.
            /// </summary>
            public byte[] MonitorOrderConfig {
                get;
                set;
            }
            
        }


        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        private IDevice m_device;

        public CmMonitorSwapping()
        {
            this.m_control = new object();
            m_needReset = true;
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // The slave's flag is cleared and the manager is flagged instead, so the save writes
            // the whole order rather than one control.
            iDynControl.IsValueChanged = false;
            this.IsValueChanged = true;

            CmTarget cmTarget = ControlManagerTools.Parse(iDynControl);
            // Only Monitor edits cause a swap; Output controls only show the output number.
            if (cmTarget.Name == CIDs.Monitor)
            {
                SwapMonitor(cmTarget.Index, GuardedConvert.ToInt32(iDynControl.ValueString));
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
            return new CmMonitorSwapping();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmMonitorSwapping();
        }

        public static ClassInfo GetClassInfo()
        {
            // Created once on first use and shared by all instances; the web factory reuses the
            // desktop factory.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmMonitorSwapping");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = m_classInfo.createControl;
            }

            return m_classInfo;
        }

        public override void LoadValues()
        {
            if (this.Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            // Clearing first prevents a reload from mixing in the previous device's order or
            // count.
            Reset();
            BeginLoad(0);

            // Only the first target device is read here and written later in SaveValues.
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.FirstOrDefault();
            if (m_device == null)
            {
                EndLoad();
                return;
            }

            m_deviceValueCollection.MonitorCount = DynLayoutTools.MaxDecoderVideoOutputCount(m_device.Type);

            List<ForwarderValue> forwarderValues = new List<ForwarderValue>();

            forwarderValues.Add(new ForwarderValue(OpCode.ConfigDecoderMonitors, 0, 1u, 5000, 0) );

            // The result is handled in ValueForwarderDoneRead, not in this method.
            new ValueForwarderLoadTask(this, m_device, forwarderValues, ValueForwarderDoneRead);

            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();
            // Index output-1 holds output's monitor; with outputs showing 2, 1, 3 the array
            // becomes {2, 1, 3}.
            var monitorOrderList = new byte[m_deviceValueCollection.MonitorCount];

            for (int output = 1; output <= m_deviceValueCollection.MonitorCount; output++)
            {
                monitorOrderList[output-1] = GuardedConvert.ToByte(GetSlave(ControlManagerTools.ComposeTarget(output.ToString(), CIDs.Monitor)).ValueString);
            }

            m_requestCount++;
            m_device.WriteDeviceValue(OpCode.ConfigDecoderMonitorsWrite, 0, monitorOrderList, GetValueOptions(null));
            EndSave();
        }

        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {

            // Calls missing the device, tag, value or options are ignored and not counted as
            // received.
            if (vo == null || vo.Device == null || vo.Tag == null || val == null)
                return;

            m_deviceValueCollection.CreateAddValueCollection(vo.Device);
            ReceivedCount++;
            CheckReceiveStatus();

        }
        void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // These lines are editor (group) specific!
            if (this.State == ControlState.Freeze)
                return;

            AddErrorMessages(args);
            ReceivedCount++;
            // Only the reply that brings the count to one is processed; later replies only raise
            // the count.
            if (ReceivedCount == 1)
            {
                bool error = false;
                foreach (KeyValuePair<ushort, ForwarderValue> fvValue in args.Values)
                {
                    // A receive error on any value marks the whole read as failed, so no control
                    // is filled from partial data.
                    if (fvValue.Value.RcpPlusValueStatus.ReceiveError > 0)
                    {
                        this.ReadWriteError = true;
                        error = true;
                    }
                }

                if (error)
                {
                    // Don't assign values, because value were not received properly.
                    // Error status is set in outer control
                    SetErrorMessageInGroup(this.ParentControl);
                    return;
                }

                ProcessReceivedValuesFromValueForwarder();
            }
        }

        static string tr(string text)
        {
            return Translator.Translate("CmMonitorSwapping", text);
        }

        private void ProcessReceivedValuesFromValueForwarder()
        {

            // Create/add main value collection
            // The create process MUST be in this method only
            // A previous process would create a value collection which would algo be used by other methods in aschnchron calls
            ValueCollection devItem = m_deviceValueCollection.CreateAddValueCollection(m_device);

            // Source
            RcpPlusValue rcpValue = m_device.GetDeviceValue((ushort)0xE207);
            if (rcpValue != null)
            {
                // Takes the first byte array of the value; if the device returns no value,
                // MonitorOrderConfig stays null and InitGUI keeps the default selections.
                devItem.MonitorOrderConfig = rcpValue.GetByteArray(0);
            }

            // The control wild have only valmap for the monitor count and no specific sln-monitor count!
            // So all outputs are equal in sln-monitors!
            InitGUI();

        }
        private void InitGUI()
        {

            // Every output gets the same choices "1" to MonitorCount, so any output can select any
            // monitor.
            ValueMapCreator valMapCreator = new ValueMapCreator();
            for (int q = 1; q <= m_deviceValueCollection.MonitorCount; q++)
                valMapCreator.Add(q.ToString());

            string theValMap = valMapCreator.Create(1);

            this.SuspendLayout();

            this.SetValmapControls("");
            this.SetValmapControls(theValMap);

            for (int output = 1; output <= m_deviceValueCollection.MonitorCount; output++)
            {
                // The Output control shows its own number as a label.
                this.GetSlave(ControlManagerTools.ComposeTarget(output.ToString(), "Output")).ValueString = output.ToString();
                this.GetSlave(ControlManagerTools.ComposeTarget(output.ToString(), "Monitor")).SetAttribute("valuemap",theValMap);
            
            }


            foreach (ValueCollection vc in m_deviceValueCollection.Values)
            {


                // The first byte goes to output 1, the second to output 2; with MonitorCount 4 and
                // bytes {3, 1, 2, 4}, output 1 shows 3. A length mismatch leaves the controls
                // untouched.
                if (vc.MonitorOrderConfig != null && vc.MonitorOrderConfig.Length == m_deviceValueCollection.MonitorCount)
                {
                    int iOutput = 1;
                    foreach (var m in vc.MonitorOrderConfig)
                    {
                        this.GetSlave(ControlManagerTools.ComposeTarget(iOutput.ToString(), "Monitor")).ValueString = m.ToString();
                        iOutput++;
                    }
                }
            }

            // The mirror is built only after the controls hold the device values, so the first
            // swap sees the loaded order.
            UpdateMonitorOrderMap();
            this.ResumeLayout();

            SendEventValueReceived();

        }

        /// <summary>
        /// Applies the value map to the target of the first "valuemap" attribute registered under
        /// "ValmapControls"; does nothing when that key is not registered.
        /// </summary>
        protected void SetValmapControls(string valueMap)
        {
            List<AttributeInfo> ais;
            if (m_registredAttibutesByKey.TryGetValue("ValmapControls", out ais))
            {
                foreach (AttributeInfo ai in ais)
                {
                    if (ai.AttributeName == "valuemap")
                    {
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, valueMap);
                        break;
                    }
                }
            }
        }

        private void UpdateMonitorOrderMap()
        {
            m_deviceValueCollection.MonitorOrder.Clear();
            for (int output = 1; output <= m_deviceValueCollection.MonitorCount; output++)
            {

                // Reads every Monitor control again rather than patching one entry, so a swap that
                // changed two controls is captured.
                m_deviceValueCollection.MonitorOrder.Add(output, GuardedConvert.ToInt32(this.GetSlave(ControlManagerTools.ComposeTarget(output.ToString(), "Monitor")).ValueString));
            }
        }

        /// <summary>
        /// Gives the edited output's previous monitor to the first other output already showing the
        /// new one. With order {1:1, 2:2, 3:3}, setting output 3 to 1 finds output 1 and sets it to
        /// 3, giving {1:3, 2:2, 3:1}. If no other output shows the new monitor, only the map is
        /// refreshed.
        /// </summary>
        private void SwapMonitor(int output, int newMonitor)
        {
            int monitorIdx;
            // Returns when the output is not in the map, for example before any load has filled
            // it.
            if (!m_deviceValueCollection.MonitorOrder.TryGetValue(output, out monitorIdx))
                return;

            for (int iTarget = 1; iTarget <= m_deviceValueCollection.MonitorCount; iTarget++)
            {
                if (iTarget != output)
                {
                    IDynControl sibling = this.GetSlave(ControlManagerTools.ComposeTarget(iTarget.ToString(), "Monitor"));
                    if (sibling.ValueString == newMonitor.ToString() )
                    {
                        sibling.ValueString = monitorIdx.ToString();
                        break;
                    }
                }
            }

            UpdateMonitorOrderMap();

        }
    }
}
