/*
 * Downloads a
 * camera's VCA configuration (the viproc buffer, read 0x08020C30, the counterpart of the upload
 * 0x08020C31 in ConfigHelper.UploadConfig). The answer is handed to the callback on the thread
 * of the sync object, with the viproc ID (the buffer's first 4 bytes, big-endian), which is also
 * given to the ConfigHelper; a failed read gives a null buffer. Cancel drops a pending answer.
 */
using System;
using System.ComponentModel;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class VCAConfigDownloader
    {
        private readonly ISynchronizeInvoke m_sync;
        private readonly Camera m_camera;
        private int m_request;

        public VCAConfigDownloader(ISynchronizeInvoke sync, Camera camera)
        {
            m_sync = sync;
            m_camera = camera;
        }

        public void Download(Action<uint, byte[]> done, ConfigHelper owner)
        {
            int request = ++m_request;
            m_camera.Device.ReadDeviceValue(RcppTools.RcppOpCodes.CONF_VIPROC_CUSTOM_PARAMETERS_r, (ushort)m_camera.ID, new ValueOptions(m_sync, (cmd, val, vo) =>
            {
                if (request != m_request)
                    return;
                byte[] buffer = vo.Error ? null : val as byte[];
                uint viproc = new VcaConfigDataClass { Buffer = buffer }.ID;
                if (viproc != 0)
                    owner.ViprocId = viproc;
                done(viproc, buffer);
            }, null));
        }

        public void Cancel()
        {
            m_request++;
        }
    }
}
