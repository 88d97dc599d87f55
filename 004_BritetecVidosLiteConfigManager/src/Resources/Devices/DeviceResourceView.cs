/*
 * Devices resource view driven by the static network-scan events. The constructor subscribes to
 * scan begin and scan done. A completed scan replaces Devices with its result, and the first one
 * also starts a 500 ms timer whose tick just tears the timer down again. Shutdown must run to
 * detach the static handlers, stop the timer and shut down the config view. Translated messages
 * for the view come from a small helper class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Britetec;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DeviceResourceViewTranslations
    {
        /// <summary>
        /// Translates text under the DeviceResourceView context.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("DeviceResourceView", text);
        }

        public class TranslatedMessages
        {
            public static string DeviceNotAttached => tr("Device is not attached and settings are not available.");
        }
    }

    public class DeviceResourceView : ResourceView, INetworkScanResourceView
    {
        protected IDeviceConfigView m_deviceConfigView;

        protected System.Timers.Timer m_firstNetworkScanTimer;

        protected bool m_firstInitDone;

        private bool m_networkScan;

        protected UtRandom m_random = new UtRandom();

        public override CM_Resource Resource => CM_Resource.Devices;

        /// <summary>
        /// m_deviceConfigView must be set before this is assigned; Shutdown clears it.
        /// </summary>
        public override bool ActiveView
        {
            get
            {
                return m_activeView;
            }
            set
            {
                m_activeView = value;
                m_deviceConfigView.ActiveView = value;
                SendFreezeEvent();
            }
        }

        public DeviceResourceView() : base()
        {
            NetworkScanRcpPlusDevices.networkScanBegin += NetworkScanBegin;
            NetworkScanRcpPlusDevices.networkScanDone += NetworkScanDone;
        }

        protected virtual void NetworkScanBegin()
        {
            if (!m_networkScan)
            {
                m_networkScan = true;
            }
        }

        /// <summary>
        /// A null scan result becomes an empty sequence, so Devices is never null after a scan.
        /// </summary>
        protected virtual void NetworkScanDone(IEnumerable<IDevice> devices)
        {
            m_networkScan = false;
            Devices = (devices ?? Enumerable.Empty<IDevice>());
            // Only the first completed scan starts the timer, and m_firstInitDone stays set
            // afterwards.
            if (!m_firstInitDone)
            {
                m_firstInitDone = true;
                if (m_firstNetworkScanTimer == null)
                {
                    m_firstNetworkScanTimer = new System.Timers.Timer();
                    // Elapsed is marshaled onto DeviceManager's synchronizing object rather than
                    // running on a thread-pool thread.
                    m_firstNetworkScanTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
                    m_firstNetworkScanTimer.Elapsed += FirstNetworkScanTimerEventProcessor;
                    m_firstNetworkScanTimer.Interval = 500.0;
                    m_firstNetworkScanTimer.Start();
                }
            }
        }

        public override void Shutdown()
        {
            // Derived classes detach their own handlers first. The static scan events are detached
            // next, because otherwise they would keep calling into this view.
            DisconnectEvents();
            NetworkScanRcpPlusDevices.networkScanBegin -= NetworkScanBegin;
            NetworkScanRcpPlusDevices.networkScanDone -= NetworkScanDone;
            if (m_firstNetworkScanTimer != null)
            {
                m_firstNetworkScanTimer.Stop();
                m_firstNetworkScanTimer.Elapsed -= FirstNetworkScanTimerEventProcessor;
            }
            m_firstNetworkScanTimer = null;
            if (m_deviceConfigView != null)
            {
                m_deviceConfigView.Shutdown();
            }
            m_deviceConfigView = null;
            m_random = null;
            base.Shutdown();
        }

        protected virtual void DisconnectEvents()
        {
        }

        protected virtual void SetListSelectedDevices()
        {
        }

        public override void Reload()
        {
            base.Reload();
            // Derived classes restore the selected devices after the base reload and before
            // DoSelect runs.
            SetListSelectedDevices();
            DoSelect();
        }

        protected void FirstNetworkScanTimerEventProcessor(object myObject, ElapsedEventArgs myEventArgs)
        {
            // The timer may already have been cleared by Shutdown. The first tick stops it and
            // drops it, so it fires only once.
            if (!(m_firstNetworkScanTimer == null))
            {
                m_firstNetworkScanTimer.Stop();
                m_firstNetworkScanTimer.Elapsed -= FirstNetworkScanTimerEventProcessor;
                m_firstNetworkScanTimer = null;
            }
        }
    }
}
