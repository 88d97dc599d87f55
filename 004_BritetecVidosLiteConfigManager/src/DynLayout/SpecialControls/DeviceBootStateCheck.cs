/*
 * Waits until devices that were
 * told to reboot are back. Every few seconds it reads each device's boot state (CONF_BOOT_STATE,
 * progress in percent). A device counts as back once it has been unreachable (no answer or an
 * error) and then reports a finished boot (100). When all are back, finished(true) is called;
 * after the time limit, finished(false). The timer runs on the thread that called Start (the UI).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class DeviceBootStateCheck
    {
        private const int PollIntervalMs = 5000;
        private static readonly TimeSpan s_timeLimit = TimeSpan.FromMinutes(20);

        private readonly object m_owner;
        private readonly object m_lock = new object();
        private readonly Dictionary<IDevice, bool> m_wentDown = new Dictionary<IDevice, bool>();
        private readonly HashSet<IDevice> m_back = new HashSet<IDevice>();
        private System.Windows.Forms.Timer m_timer;
        private DateTime m_started;

        /// <summary>Called once with true when all devices are back, false on the time limit.</summary>
        public Action<bool> finished;

        public DeviceBootStateCheck(object owner)
        {
            m_owner = owner;
        }

        public void Start(IEnumerable<IDevice> devices)
        {
            Stop();
            lock (m_lock)
            {
                m_wentDown.Clear();
                m_back.Clear();
                foreach (IDevice device in devices ?? Enumerable.Empty<IDevice>())
                {
                    m_wentDown[device] = false;
                }
            }
            m_started = DateTime.Now;
            m_timer = new System.Windows.Forms.Timer { Interval = PollIntervalMs };
            m_timer.Tick += OnTick;
            m_timer.Start();
        }

        public void Stop()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Tick -= OnTick;
                m_timer.Dispose();
                m_timer = null;
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            bool allBack;
            List<IDevice> pending;
            lock (m_lock)
            {
                pending = m_wentDown.Keys.Where(d => !m_back.Contains(d)).ToList();
                allBack = pending.Count == 0;
            }
            if (allBack || DateTime.Now - m_started > s_timeLimit)
            {
                Stop();
                finished?.Invoke(allBack);
                return;
            }
            foreach (IDevice device in pending)
            {
                // a device that does not answer within the next poll counts as down
                bool[] answered = new bool[1];
                device.ReadDeviceValue(RcppOpCodes.CONF_BOOT_STATE, 0, new ValueOptions(OnBootState, answered));
                IDevice d = device;
                System.Threading.Tasks.Task.Delay(PollIntervalMs - 500).ContinueWith(t =>
                {
                    lock (m_lock)
                    {
                        if (!answered[0])
                        {
                            m_wentDown[d] = true;
                        }
                    }
                });
            }
        }

        private void OnBootState(string cmd, object value, ValueOptions vo)
        {
            IDevice device = vo.Device;
            lock (m_lock)
            {
                ((bool[])vo.Tag)[0] = true;
                if (device == null || !m_wentDown.ContainsKey(device))
                {
                    return;
                }
                if (vo.Error || value == null)
                {
                    m_wentDown[device] = true;
                }
                else if (m_wentDown[device] && Convert.ToUInt64(value) >= 100)
                {
                    m_back.Add(device);
                }
            }
        }
    }
}
