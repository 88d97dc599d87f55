/*
 * Makes sure the VCA settings of every device are cached before a page is entered. TryLoad returns
 * true when nothing is missing. Otherwise it starts one ValueForwarderLoadTask per incomplete
 * device and returns false. The continuation runs once the last of those devices reports back,
 * unless Cancel has cleared it first.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    internal class InitialValuesVCA
    {
        protected Action m_continueWith;
        
        /// <summary>
        /// Opcodes that must all be cached for a device to count as complete.
        /// </summary>
        private static readonly List<OpCode> VCAValues = new List<OpCode>
        {
            OpCode.cam_in_vca_custom_setting_cfg,
            OpCode.cam_in_vca_test_sensitivity_cfg,
            OpCode.cam_in_vca_dyn_section_0_cfg,
            OpCode.cam_in_vca_dyn_section_1_cfg,
            OpCode.cam_in_vca_traffic_light_status
        };

        private List<IDevice> m_missingVCA = new List<IDevice>();

        public InitialValuesVCA() { }

        public bool TryLoad(IEnumerable<IDevice> devices, Action continueWith, ISynchronizeInvoke sync)
        {
            var readyToEnter = true;

            m_continueWith = continueWith;

            foreach (var dev in devices)
            {
                uint inputCount = (uint)(dev.Capabilities?.VideoInputCount ?? 0);

                // A device is queued only if it has video inputs, is authenticated, and some
                // listed opcode has no cached value or fails IsNumDescrSet for its input count.
                if (inputCount != 0 && dev.Status == DeviceStatus.Authenticated && VCAValues.Any(v =>
                {
                    var rcpValue = dev.GetDeviceValue(v);

                    return (rcpValue is null || !rcpValue.IsNumDescrSet((ushort)inputCount));
                }))
                {
                    m_missingVCA.Add(dev);
                }
            }

            readyToEnter = m_missingVCA.Count == 0;

            // The timeout given to every ForwarderValue rises from 5000 to 30000 when any device
            // in the set is a PTZ camera.
            int timeout = 5000;
            if (devices.Any(d => d.IsPTZCamera))
            {
                timeout = 30000;
            }

            foreach (var devWithMissingVCA in m_missingVCA)
            {
                uint inputCount = (uint)(devWithMissingVCA.Capabilities?.VideoInputCount ?? 0);

                var forwarderValues = new List<ForwarderValue>();

                VCAValues.ForEach(vcaVal =>
                {
                    forwarderValues.Add(new ForwarderValue(vcaVal, 1, inputCount, timeout, 0));
                });

                _ = new ValueForwarderLoadTask(devWithMissingVCA, forwarderValues, ValueForwarderDoneRead, sync);
            }

            return readyToEnter;
        }
        public void Cancel()
        {
            // Make later calls do nothing.
            m_continueWith = null;
        }

        /// <summary>
        /// Runs when each load task finishes. The lock guards the shared list, and a null device
        /// removes nothing. The continuation runs once, when the list becomes empty, and is then
        /// cleared so later callbacks do nothing.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            lock (m_missingVCA)
            {
                if (device != null)
                {
                    if (m_missingVCA.Contains(device))
                    {
                        m_missingVCA.Remove(device);
                    }
                }

                if (m_missingVCA.Count() == 0)
                {
                    m_continueWith?.Invoke();
                    m_continueWith = null;
                }
            }
        }
    }
}
