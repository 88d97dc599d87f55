/*
 * Stand-in: the RPC client through which DivarAN3k5kDevice
 * uploads firmware to recorders of another maker. That client and its server are not rebuilt:
 * UploadFirmware checks the file and then reports Failed ("not supported"), so the device's
 * upload ends with an error instead of hanging. Only the members DivarAN3k5kDevice calls.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DahuaRpc2 : IDisposable
    {
        public enum FirmwareUploadStatus { Upgrading, Upgraded, Failed }

        public delegate void FirmwareUploadStatusEvent(FirmwareUploadStatus status, string msg, int progress);

        public event FirmwareUploadStatusEvent onFirmwareUploadStatus;

        private readonly string m_type;
        private readonly int m_port;

        public DahuaRpc2(IDevice device, string type, int port)
        {
            m_type = type;
            m_port = port;
        }

        public void UploadFirmware(string path)
        {
            string message = File.Exists(path)
                ? $"Firmware upload over the {m_type} interface (port {m_port}) is not supported"
                : $"File not found: {path}";
            Task.Run(() => onFirmwareUploadStatus?.Invoke(FirmwareUploadStatus.Failed, message, 0));
        }

        public void TerminateFirmwareUpload() { }

        public void Dispose()
        {
            onFirmwareUploadStatus = null;
        }
    }
}
