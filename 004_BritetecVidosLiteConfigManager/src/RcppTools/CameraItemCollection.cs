using System;
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// One camera behind a proxy
    /// device (video stream gateway, VRM proxy).
    /// </summary>
    public class CameraItem
    {
        public ushort ID { get; set; }
        public Url Url { get; set; }
        /// <summary>device type name (DeviceTypes.GetType)</summary>
        public string DeviceType { get; set; } = nameof(Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.Unknown);
        public string DeviceTypeGUI { get; set; } = string.Empty;
        /// <summary>set when the camera is reached through ONVIF</summary>
        public string ProfileToken { get; set; } = string.Empty;
        public string CameraName { get; set; } = string.Empty;
    }

    /// <summary>
    /// The cameras behind a proxy
    /// device, by camera ID (RcppDevice.GetVRMProxySubDevices). The addresses come as one string
    /// per camera ID (num descriptor 1..MaxCameraCount): "URL;device type;device type GUI
    /// name;ONVIF profile token" (only the URL is required); the names as one string per ID.
    /// </summary>
    public class CameraItemCollection
    {
        public int MaxCameraCount { get; set; } = 256;

        public SortedDictionary<ushort, CameraItem> CameraByID { get; } = new SortedDictionary<ushort, CameraItem>();

        /// <summary>reads the camera addresses; false when none is set</summary>
        public bool updateCameras(RcpPlusValue addresses)
        {
            CameraByID.Clear();
            for (int id = 1; id <= MaxCameraCount && id <= ushort.MaxValue; id++)
            {
                if (!addresses.TryGetValue((ushort)id, out object value) || !(value is string text) || string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                string[] parts = text.Split(';');
                var item = new CameraItem { ID = (ushort)id, Url = new Url(parts[0].Trim()) };
                if (parts.Length > 1 && parts[1].Length > 0) item.DeviceType = parts[1].Trim();
                if (parts.Length > 2) item.DeviceTypeGUI = parts[2].Trim();
                if (parts.Length > 3) item.ProfileToken = parts[3].Trim();
                CameraByID[(ushort)id] = item;
            }
            return CameraByID.Count > 0;
        }

        public void updateCameraNames(RcpPlusValue names)
        {
            foreach (var item in CameraByID.Values)
            {
                if (names.TryGetValue(item.ID, out object value) && value is string name)
                {
                    item.CameraName = name;
                }
            }
        }
    }
}
