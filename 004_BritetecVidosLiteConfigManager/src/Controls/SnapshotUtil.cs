/*
 * The folder of one camera under
 * the application data folder, where the analytics keep the camera's snapshot and the detector
 * samples, and the snapshot itself: GetSnapshotAsync saves the current frame of the live video
 * there, DeleteSnapshot removes it again when the video disconnects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public static class SnapshotUtil
    {
        private const string SnapshotFile = "snapshot.jpg";

        public class Snapshot
        {
            public bool Success;
            public string Path;
        }

        /// <summary>
        /// Example: camera 2 of the device with MAC 00:07:5f:12:34:56 gives
        /// &lt;application data&gt;/Snapshots/00075f123456_2. Without a MAC the device address is used.
        /// </summary>
        public static StringBuilder FindCamPath(Camera cam)
        {
            string device = cam.Device.MacAddress;
            if (string.IsNullOrEmpty(device))
                device = cam.Device.URL?.ToString() ?? "";
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { ':', '-', '/', '\\' }).ToArray();
            string name = new string(device.Where(c => !invalid.Contains(c)).ToArray()) + "_" + cam.ID;
            return new StringBuilder(Path.Combine(global::Britetec.VidosLite.Config.GetApplicationDataDir(), "Snapshots", name));
        }

        public static async Task<Snapshot> GetSnapshotAsync(Camera cam, ILiveVideo video)
        {
            string dir = FindCamPath(cam).ToString();
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, SnapshotFile);
            bool saved = video != null && await video.SaveSnapshot(path);
            return new Snapshot { Success = saved && File.Exists(path), Path = path };
        }

        public static void DeleteSnapshot(Camera cam)
        {
            try
            {
                string path = Path.Combine(FindCamPath(cam).ToString(), SnapshotFile);
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                ConfigHelper.Log("DeleteSnapshot: " + ex.Message);
            }
        }
    }
}
