/*
 * Fetches a picture (snapshot, reference image) from a device over HTTP and hands it, or the
 * error, to the caller on the thread of the control given at construction. ImageCheck tells a
 * picture from what a device sends instead (an HTML page, text or nothing) by its first bytes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class WebImageLoader
    {
        public enum ImageType
        {
            Unknown,
            Jpeg,
            Png,
            Gif,
            Bmp
        }

        public static readonly ImageType[] InvalidImageTypes = { ImageType.Unknown };

        private readonly Control m_syncControl;
        private AdvHttpClient m_httpClient;

        public Action<object, Image> imageReceived;
        public Action<object, string> error;

        public WebImageLoader(Control syncControl)
        {
            m_syncControl = syncControl;
        }

        /// <summary>Senders of the callbacks; VideoSnapshot passes itself.</summary>
        public object Sender { get; set; }

        public static ImageType ImageCheck(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 4)
                return ImageType.Unknown;
            if (bytes[0] == 0xFF && bytes[1] == 0xD8)
                return ImageType.Jpeg;
            if (bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
                return ImageType.Png;
            if (bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
                return ImageType.Gif;
            if (bytes[0] == 'B' && bytes[1] == 'M')
                return ImageType.Bmp;
            return ImageType.Unknown;
        }

        /// <summary>Starts the download of path (relative to the device's HTTP address, or absolute).</summary>
        public void LoadPicture(string path, IDevice device)
        {
            m_httpClient?.Dispose();
            m_httpClient = new AdvHttpClient(device);
            m_httpClient.GetAsync(path.StartsWith("http", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/") ? path : "/" + path, OnResponse);
        }

        public void Cancel()
        {
            m_httpClient?.Dispose();
            m_httpClient = null;
        }

        private void OnResponse(AdvHttpClientResponse r)
        {
            if (!r.Completed)
                return;
            if (r.Error || r.Stream == null)
            {
                Post(() => error?.Invoke(Sender ?? this, r.ErrorMessage ?? "no data"));
                return;
            }
            MemoryStream copy = r.GetStreamCopy();
            byte[] bytes = copy.ToArray();
            if (InvalidImageTypes.Contains(ImageCheck(bytes)))
            {
                Post(() => error?.Invoke(Sender ?? this, "no image"));
                return;
            }
            Image image = Image.FromStream(copy);
            Post(() => imageReceived?.Invoke(Sender ?? this, image));
        }

        private void Post(Action action)
        {
            if (m_syncControl != null && m_syncControl.IsHandleCreated)
                m_syncControl.BeginInvoke(action);
            else
                action();
        }
    }
}
