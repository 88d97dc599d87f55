/*
 * Reads the configuration seal of a device
 * (CMSecurity compares it with the seal stored in the device's backups). The value is the device's
 * ConfConfigSealingStatus record, read as a byte array (RCP+ type byte 0x0C) under its tag code.
 */
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class SoftwareSeal
    {
        private static readonly OpCode SealingStatusOpCode = (OpCode)(((uint)RcppTagCode.ConfConfigSealingStatus << 16) | 0x0C30u);

        private readonly RcppDevice m_device;

        /// <summary>The seal read by GetSealStatus; empty (all zero) until then or when the device did not answer.</summary>
        public ConfConfigSealingStatus SealData { get; private set; } = new ConfConfigSealingStatus(null);

        public SoftwareSeal(RcppDevice device)
        {
            m_device = device;
        }

        /// <summary>Reads the seal from the device; the task ends with the answer (or error).</summary>
        public Task GetSealStatus()
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            m_device.ReadDeviceValue(SealingStatusOpCode, 0, new ValueOptions((id, val, vo) =>
            {
                RcpPlusValue value = m_device.GetDeviceValue((ushort)RcppTagCode.ConfConfigSealingStatus);
                SealData = new ConfConfigSealingStatus(value?.GetByteArray(0));
                done.TrySetResult(true);
            }));
            return done.Task;
        }
    }
}
