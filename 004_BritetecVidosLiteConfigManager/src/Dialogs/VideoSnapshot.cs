/*
 * One camera's snapshot in the snapshot list: which device and camera it shows and the loader
 * that fetches the picture. Load starts the download; the picture arrives through imageReceived,
 * a failure through Loader.error, both with this snapshot as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class VideoSnapshot : IDisposable
    {
        private readonly IDevice m_device;
        private readonly string m_url;

        public Action<object, Image> imageReceived;

        public VideoSnapshot(IDevice device, string url, int cameraID, Control syncControl)
        {
            m_device = device;
            m_url = url;
            CameraID = cameraID;
            Name = device.Name;
            DeviceID = device.URL.ID;
            DeviceType = device.Type;
            Loader = new WebImageLoader(syncControl) { Sender = this };
            Loader.imageReceived = (sender, image) => imageReceived?.Invoke(this, image);
        }

        public WebImageLoader Loader { get; }
        public string Name { get; }
        public string DeviceID { get; }
        public DeviceType DeviceType { get; }
        public int CameraID { get; }

        public void Load()
        {
            Loader.LoadPicture(m_url, m_device);
        }

        public void Cancel()
        {
            Loader.Cancel();
        }

        public void Dispose()
        {
            Loader.Cancel();
        }
    }
}
