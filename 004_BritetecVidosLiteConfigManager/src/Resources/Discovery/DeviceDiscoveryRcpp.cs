/*
 * Finds out over RCP+ what device answers at a URL. Start runs Discover on a worker task and
 * raises done with the URL's ID and whether a nonzero device type was derived. Discover opens the
 * client and reads the hardware version first, because a failure there decides between Unreachable
 * and AuthenticationFailed. It then reads the software version, name, MAC address and product and
 * variant IDs, each through Read, which blocks until the reply callback runs or a timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>Names shared by the ways of finding out what device answers at an address (IDeviceDiscovery).</summary>
    public static class DeviceDiscovery
    {
        public delegate void DoneEvent(string url, bool success);

        /// <summary>
        /// None stays the value until a discovery has ended.
        /// </summary>
        public enum ResultEn
        {
            None,
            Succeeded,
            Unreachable,
            AuthenticationFailed,
        }
    }

    /// <summary>
    /// Finds out over RCP+ what device answers at a URL: reads hardware and software version, name,
    /// MAC address and type IDs, and derives the device type from them.
    /// </summary>
    public class DeviceDiscoveryRcpp : IDeviceDiscovery
    {
        private readonly int m_timeout;
        /// <summary>
        /// Lives only while Discover runs: Read sends through it and Dispose disconnects and clears
        /// it.
        /// </summary>
        private RcpClient m_client;

        public event DeviceDiscovery.DoneEvent done;

        public DeviceDiscoveryRcpp(Url url, int timeout)
        {
            URL = url;
            m_timeout = timeout;
        }

        public Url URL { get; }
        public DeviceType Type { get; set; }
        public string HwVersion { get; private set; } = string.Empty;
        public string SwVersion { get; private set; } = string.Empty;
        public string MacAddress { get; set; } = string.Empty;
        public string UnitName { get; set; } = string.Empty;
        public string Manufacturer => string.Empty;
        public ConfCapabilityList DeviceCapability => null;
        public Dictionary<int, string> CameraName { get; } = new Dictionary<int, string>();
        public bool AuthenticationValid { get; private set; }
        public DeviceDiscovery.ResultEn Result { get; private set; }
        public string ErrorMsg { get; private set; } = string.Empty;
        public string GUID { get; private set; } = string.Empty;

        /// <summary>Runs the reads on a worker thread; done reports the URL and whether a type was found.</summary>
        public void Start()
        {
            Task.Run(() =>
            {
                // done is raised on the thread-pool thread, not on the caller's.
                bool success = Discover();
                done?.Invoke(URL.ID, success);
            });
        }

        private bool Discover()
        {
            try
            {
                m_client = new RcpClient(URL.URL, URL.Credential);
                byte[] hw = Read(OpCode.DeviceHardwareVersion, out int status);
                if (hw == null)
                {
                    // Status 0x40 or 0xA0 counts as failed authentication; any other status,
                    // including ResponseTimeout, counts as unreachable.
                    Result = status == 0x40 || status == 0xA0 ? DeviceDiscovery.ResultEn.AuthenticationFailed : DeviceDiscovery.ResultEn.Unreachable;
                    ErrorMsg = RcppDevice.GetErrorString(status);
                    return false;
                }
                int level = m_client.getPrivilegeLevel();
                // Only privilege levels 2 and 255 count as valid authentication.
                AuthenticationValid = level == 2 || level == 255;
                HwVersion = ToText(OpCode.DeviceHardwareVersion, hw);
                // These later reads ignore their status: a failed read gives null, which ToText
                // turns into an empty string.
                SwVersion = ToText(OpCode.DeviceSoftwareVersion, Read(OpCode.DeviceSoftwareVersion, out _));
                UnitName = ToText(OpCode.DeviceName, Read(OpCode.DeviceName, out _));
                byte[] mac = Read(OpCode.MACAddress, out _);
                // The MAC is taken only at exactly six bytes, which BitConverter writes as hex
                // pairs joined by dashes, such as "00-1A-2B-3C-4D-5E".
                if (mac != null && mac.Length == 6)
                {
                    MacAddress = BitConverter.ToString(mac);
                }
                uint productID = 0, variantID = 0;
                byte[] ids = Read(OpCode.VariantID, out _);
                if (ids != null && ids.Length >= 8)
                {
                    // Each ID is read big-endian, so bytes 00 00 01 02 give 258; bytes past the
                    // eighth are ignored, and a shorter reply leaves both IDs at 0.
                    productID = (uint)(ids[0] << 24 | ids[1] << 16 | ids[2] << 8 | ids[3]);
                    variantID = (uint)(ids[4] << 24 | ids[5] << 16 | ids[6] << 8 | ids[7]);
                }
                // The hardware version text is parsed as hex, so "1A" gives 26; if parsing fails,
                // hwVersion stays 0.
                uint.TryParse(HwVersion, System.Globalization.NumberStyles.HexNumber, null, out uint hwVersion);
                Type = DeviceTypes.GetDeviceType(hwVersion, productID, variantID, UnitName);
                // Result is Succeeded even when no type matched, while done then reports false
                // because Type is 0.
                Result = DeviceDiscovery.ResultEn.Succeeded;
                return Type != 0;
            }
            catch (Exception ex)
            {
                // Any exception from the client counts as unreachable, with its message kept.
                Result = DeviceDiscovery.ResultEn.Unreachable;
                ErrorMsg = ex.Message;
                return false;
            }
            finally
            {
                // Disconnects on every exit, including the early return and the catch.
                Dispose();
            }
        }

        /// <summary>One read; null on an error status (given in status) or a timeout.</summary>
        private byte[] Read(OpCode opCode, out int status)
        {
            byte[] data = null;
            int result = 0;
            using (ManualResetEventSlim answered = new ManualResetEventSlim(false))
            {
                // The callback copies the payload only for status 0.
                m_client.sendRequest(m_timeout, opCode, 0, 0, (state, hdr, payload) =>
                {
                    result = hdr.status;
                    if (hdr.status == 0)
                    {
                        data = new byte[payload.available()];
                        payload.read(data, 0, data.Length);
                    }
                    answered.Set();
                }, null);
                // Waits one second longer than the request timeout; if no reply arrives in that
                // time, the status becomes ResponseTimeout.
                if (!answered.Wait(m_timeout + 1000))
                {
                    result = (int)RcppDevice.RcppErrorCodes.ResponseTimeout;
                }
            }
            status = result;
            return status == 0 ? data : null;
        }

        /// <summary>Text of a reply by the opcode's type byte: P_UNICODE is UTF-16 big-endian, P_STRING UTF-8.</summary>
        private static string ToText(OpCode opCode, byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // The type byte is bits 8 to 15 of the opcode; a value of 0x14 selects UTF-16
            // big-endian.
            System.Text.Encoding encoding = (((uint)opCode >> 8) & 0xFF) == 0x14 ? System.Text.Encoding.BigEndianUnicode : System.Text.Encoding.UTF8;
            // Trailing NUL characters are removed, so "ABC\0\0" gives "ABC".
            return encoding.GetString(data).TrimEnd('\0');
        }

        public void Dispose()
        {
            // A second call does nothing, because m_client is already null.
            m_client?.disconnect();
            m_client = null;
        }
    }
}
