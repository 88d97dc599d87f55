/*
 * Two hooks act on RCPP commands for a single device. The after-send hook clears the
 * forced-password flag on the device's RCPP capabilities once the matching opcode has been
 * processed. The before-send hook answers a software-version request from the device's stored
 * SWVersion. It formats that version and completes the pending request with the resulting ASCII
 * bytes.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices.RcppHooks
{
    /// <summary>
    /// Resets <see cref="ConfDeviceCapabilities.IsInForcePwdMode"/> after the FW has processed a ForcePwd.Set command, so that
    /// the password is no longer forced to be changed at the next login, if it wasn't in the first place
    /// </summary>
    internal class ForcePwdModeHook : IRcppAfterSendHook
    {
        private const uint ForcePwdSetOpCode = 198839345u;

        #region IRcppAfterSendHook Members

        /// <summary>
        /// Reports the single opcode this hook is tied to; OnAfterSend still rechecks the opcode it
        /// receives.
        /// </summary>
        public uint OpCode
        {
            get { return ForcePwdSetOpCode; }
        }

        public void OnAfterSend(IDeviceIdentifiers deviceIdentifiers, IDeviceInterop deviceInterop, uint opCode, uint sessionId, ushort num)
        {
            // Only an IDevice that has capabilities can be updated; any other interop object, or a
            // device without capabilities, is ignored.
            var device = deviceInterop as IDevice;
            if (device == null || device.Capabilities == null)
            { return; }

            // The flag is cleared only when the device exposes RCPP capabilities; otherwise
            // nothing changes.
            if (opCode == ForcePwdSetOpCode
                && device.Capabilities.TryGetRcpp(out var capabilities))
            {
                capabilities.IsInForcePwdMode = false;
            }
        }

        #endregion
    }

    internal class SoftwareVersionHook : IRcppBeforeSendHook
    {
        private const uint SoftwareVersionGetOpCode = 215224368u;

        public uint OpCode
        {
            get { return SoftwareVersionGetOpCode; }
        }

        /// <summary>
        /// Returns true untouched for any other opcode, false when the request state, the device or
        /// its SWVersion is missing, and true once the request has been completed.
        /// </summary>
        public bool OnBeforeSend(IDeviceIdentifiers deviceIdentifiers, IDeviceInterop deviceInterop, uint opCode, uint sessionId, ushort num, object rcpOutputStream, object callback, object obj)
        {
            if (opCode != SoftwareVersionGetOpCode)
            { return true; }
            var state = obj as RcppDevice.RcpRequestState;
            if (state == null)
            { return false; } 
            var device = deviceInterop as IDevice;
            if (device == null)
            { return false; }
            if (string.IsNullOrEmpty(device.SWVersion))
            { return false; }
            // The stored version becomes a human-readable firmware string, and its ASCII bytes are
            // the request's result; TrySetResult leaves an already completed task unchanged.
            var firmware = VersionTools.GetString(VersionTools.VersionType.VideoJetFirmwareHumanReadable, device.SWVersion, false, true);
            var bytes = System.Text.Encoding.ASCII.GetBytes(firmware);
            state.TaskCompletionSource.TrySetResult(bytes);
            return true;
        }
    }
}
