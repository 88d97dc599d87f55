/*
 * The devices and video
 * inputs (cameras) that a page reads from and writes to. Unless cameras are given, the cameras
 * of a target are those of its devices. Parents is the target a sub-device selection came from.
 * Pools are the storage pools of a system configuration selected as target (xpath ids with a
 * pool id placeholder are read and written once per pool).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface IIoTarget : IDisposable
    {
        IEnumerable<IDevice> Devices { get; set; }
        IEnumerable<ISubDevice> Cameras { get; set; }
        List<Pool> Pools { get; }
        IIoTarget Parents { get; }
        TargetMode SelectionMode { get; set; }
        void Set(IEnumerable<IDevice> devices, IEnumerable<ISubDevice> cameras, TargetMode mode);
        void Update();
        /// <summary>The first camera of the target, or null.</summary>
        ISubDevice FirstCamera();
    }

    /// <summary>A storage pool of a system configuration, by its id.</summary>
    public class Pool
    {
        public Pool(string id)
        {
            ID = id;
        }

        public string ID { get; private set; }
    }

    public class IoTarget : IIoTarget
    {
        private List<IDevice> m_devices = new List<IDevice>();
        private List<ISubDevice> m_cameras = new List<ISubDevice>();
        private bool m_camerasGiven;

        public IoTarget() { }

        public IoTarget(IIoTarget target)
        {
            if (target == null) return;
            m_devices = target.Devices?.ToList() ?? new List<IDevice>();
            m_cameras = target.Cameras?.ToList() ?? new List<ISubDevice>();
            m_camerasGiven = true;
            Pools.AddRange(target.Pools ?? new List<Pool>());
            Parents = target.Parents;
            SelectionMode = target.SelectionMode;
        }

        public IoTarget(IEnumerable<IDevice> devices)
        {
            Set(devices, null, TargetMode.Devices);
        }

        public IoTarget(IDevice device) : this(new[] { device }) { }

        public IoTarget(ISubDevice camera)
        {
            Set(camera?.Device != null ? new[] { camera.Device } : null, new[] { camera }, TargetMode.VideoInputs);
        }

        public IEnumerable<IDevice> Devices
        {
            get { return m_devices; }
            set { m_devices = value?.ToList() ?? new List<IDevice>(); if (!m_camerasGiven) Update(); }
        }

        public ISubDevice FirstCamera()
        {
            return Cameras?.FirstOrDefault();
        }

        public IEnumerable<ISubDevice> Cameras
        {
            // the devices' cameras as they are now (a device's video inputs come with its initial values)
            get { if (!m_camerasGiven) Update(); return m_cameras; }
            set { m_cameras = value?.ToList() ?? new List<ISubDevice>(); m_camerasGiven = value != null; }
        }

        public List<Pool> Pools { get; } = new List<Pool>();
        public IIoTarget Parents { get; set; }
        public TargetMode SelectionMode { get; set; } = TargetMode.Devices;

        public void AddDevice(IDevice device)
        {
            if (device != null && !m_devices.Contains(device)) m_devices.Add(device);
            if (!m_camerasGiven) Update();
        }

        public void AddCamera(ISubDevice camera)
        {
            if (camera == null || m_cameras.Contains(camera)) return;
            m_camerasGiven = true;
            m_cameras.Add(camera);
            if (camera.Device != null && !m_devices.Contains(camera.Device)) m_devices.Add(camera.Device);
        }

        /// <summary>Sets the devices and cameras; TargetMode.Unknown takes the mode of what is given (video inputs when cameras are given, else devices).</summary>
        public void Set(IEnumerable<IDevice> devices, IEnumerable<ISubDevice> cameras, TargetMode mode)
        {
            m_devices = devices?.Where(d => d != null).ToList() ?? new List<IDevice>();
            m_camerasGiven = cameras != null;
            m_cameras = cameras?.Where(c => c != null).ToList() ?? new List<ISubDevice>();
            SelectionMode = mode != TargetMode.Unknown ? mode : m_camerasGiven ? TargetMode.VideoInputs : TargetMode.Devices;
            if (!m_camerasGiven) Update();
        }

        /// <summary>Takes the cameras of the devices again (when they were not given).</summary>
        public void Update()
        {
            if (m_camerasGiven) return;
            m_cameras = m_devices.Where(d => d.Camera != null).SelectMany(d => d.Camera.Values).ToList();
        }

        public void Dispose()
        {
            m_devices.Clear();
            m_cameras.Clear();
            Pools.Clear();
        }
    }
}
