/*
 * The "cmcbs" control of
 * the CBS page. It is handed its devices through Set("devices", ...), reads each device's socket-knocker
 * mode (LoadValues, then dbchanged "ValuesReceived"), switches the mode on where it is off (SaveValues, then
 * "ValuesSaved"), writes raw RCP+ values to all devices (WriteRcppValue) and, while SendEventCbsStatus is set,
 * reads each device's CBS status once a second and reports the statuses of a round through "CbsStatus".
 * While IsControlLocked is set, LoadValues and SaveValues do nothing.
 */
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Has no visible control of its own: the control object is a plain object and all results go
    /// out through dbchanged, so a page hosting it talks to it only through Set, LoadValues,
    /// SaveValues, WriteRcppValue and SendEventCbsStatus.
    /// </summary>
    public class CmCBS : DynControlManager<object>
    {
        public delegate void DbChangedDelegate(string name, object value);

        /// <summary>Raised with "ValuesReceived"/"ValuesSaved" (bool: no error) and "CbsStatus" (Dictionary&lt;IDevice, byte[]&gt;).</summary>
        public event DbChangedDelegate dbchanged;

        /// <summary>
        /// Only this exact value counts as on; SaveValues treats any other read mode, such as 0 or
        /// 2, as off and writes this value.
        /// </summary>
        private const uint SocketKnockerModeOn = 1;
        private const ushort CbsStatusNumDescr = 1;
        private const int StatusPollInterval = 1000;

        /// <summary>
        /// Shared by all instances and built on the first GetClassInfo call.
        /// </summary>
        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Replaced as a whole by Set("devices", ...), never changed in place.
        /// </summary>
        private List<IDevice> m_devices = new List<IDevice>();
        /// <summary>
        /// Filled only by successful reads, so a device whose read failed gets no entry and
        /// SaveValues will not write to it.
        /// </summary>
        private readonly Dictionary<IDevice, ValueCollection> m_deviceValueCollection = new Dictionary<IDevice, ValueCollection>();
        /// <summary>
        /// Holds the statuses of the current round only; ReadCbsStatus clears it when a new round
        /// starts.
        /// </summary>
        private readonly Dictionary<IDevice, byte[]> m_cbsStatus = new Dictionary<IDevice, byte[]>();
        /// <summary>
        /// Null while no poll runs; StartStatusPoll and StopStatusPoll use that as their guard. A
        /// Windows Forms timer raises Tick on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer m_statusTimer;
        private bool m_sendEventCbsStatus;
        /// <summary>
        /// Number of reads or writes of the current LoadValues or SaveValues batch still
        /// unanswered. Each callback lowers it, and the batch's dbchanged event fires when it
        /// reaches zero. Both methods share it.
        /// </summary>
        private int m_pending;
        /// <summary>
        /// Above zero while a status round is open, which makes ReadCbsStatus skip the tick.
        /// </summary>
        private int m_statusPending;
        /// <summary>
        /// Set by any failed callback in a batch and sent as the inverted flag, so one failed
        /// device of five reports false.
        /// </summary>
        private bool m_error;

        /// <summary>The values read from one device.</summary>
        public class ValueCollection
        {
            public uint SocketKnockerMode { get; set; }
        }

        public CmCBS()
        {
            m_control = new object();
            SupportAutoSave = false;
        }

        public bool IsControlLocked { get; set; }

        /// <summary>
        /// Returns the live dictionary, not a copy; the next LoadValues clears it.
        /// </summary>
        public Dictionary<IDevice, ValueCollection> DeviceValueCollectionP
        {
            get { return m_deviceValueCollection; }
        }

        public bool SendEventCbsStatus
        {
            get { return m_sendEventCbsStatus; }
            // Setting true twice creates no second timer, because StartStatusPoll returns early
            // when one exists.
            set
            {
                m_sendEventCbsStatus = value;
                if (value)
                {
                    StartStatusPoll();
                }
                else
                {
                    StopStatusPoll();
                }
            }
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmCBS();
        }

        /// <summary>
        /// The desktop and the web variant both create a plain CmCBS.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmcbs");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void Set(string key, object val)
        {
            if (key == "devices")
            {
                // A value that is not a List<IDevice>, or null, leaves an empty device list.
                m_devices = val as List<IDevice> ?? new List<IDevice>();
                return;
            }
            base.Set(key, val);
        }

        public override void LoadValues()
        {
            if (IsControlLocked)
            {
                return;
            }

            // Clearing first drops devices that are no longer in the list.
            m_deviceValueCollection.Clear();
            m_error = false;
            m_pending = m_devices.Count;
            // With no devices, success is reported at once, because no callback would ever bring
            // the counter to zero.
            if (m_pending == 0)
            {
                SendDbChanged("ValuesReceived", true);
                return;
            }

            foreach (IDevice device in m_devices.ToArray())
            {
                // Each callback is bound to the device it was issued for, since the callback is
                // given only id, value and options.
                IDevice d = device;
                d.ReadDeviceValue(OpCode.SocketKnockerMode, 0, GetValueOptions((id, val, vo) => OnSocketKnockerModeRead(d, val, vo)));
            }
        }

        /// <summary>Switches the socket-knocker mode on in every device that reported it off.</summary>
        public override void SaveValues()
        {
            if (IsControlLocked)
            {
                return;
            }

            m_error = false;
            var devicesOff = new List<IDevice>();
            // For example, devices read as 1, 0 and 2 give two devices to write.
            foreach (var item in m_deviceValueCollection)
            {
                if (item.Value.SocketKnockerMode != SocketKnockerModeOn)
                {
                    devicesOff.Add(item.Key);
                }
            }

            m_pending = devicesOff.Count;
            if (m_pending == 0)
            {
                SendDbChanged("ValuesSaved", true);
                return;
            }

            foreach (IDevice device in devicesOff)
            {
                IDevice d = device;
                d.WriteDeviceValue(WriteOpCode(OpCode.SocketKnockerMode), 0, SocketKnockerModeOn,
                                   GetValueOptions((id, val, vo) => OnSocketKnockerModeWritten(d, vo)));
            }
        }

        /// <summary>Writes val to every device; tag goes into the write's options.</summary>
        public void WriteRcppValue(OpCode opCode, int numDescr, object tag, byte[] val)
        {
            foreach (IDevice device in m_devices.ToArray())
            {
                IDevice d = device;
                // The cast wraps numDescr values above 65535, so 65536 becomes 0. Write errors are
                // only logged; they raise no dbchanged event and touch no counter.
                d.WriteDeviceValue(WriteOpCode(opCode), (ushort)numDescr, val, GetValueOptions((id, v, vo) =>
                {
                    if (vo != null && vo.Error)
                    {
                        CmLog.Log(LoggingType.Error, "CmCBS: Error writing " + opCode + " to " + d.Name + ": " + vo.ErrorMessage);
                    }
                }, tag));
            }
        }

        public override void Freeze(bool freeze)
        {
            base.Freeze(freeze);
            // Unfreezing does not restart polling; SendEventCbsStatus stays true until it is set
            // again.
            if (freeze)
            {
                StopStatusPoll();
            }
        }

        public override void Dispose()
        {
            StopStatusPoll();
            base.Dispose();
        }

        private void OnSocketKnockerModeRead(IDevice device, object val, ValueOptions vo)
        {
            // Results that arrive while the page is frozen are ignored.
            if (m_freeze)
            {
                return;
            }

            if (vo != null && vo.Error)
            {
                m_error = true;
            }
            else
            {
                byte[] arr = val as byte[];
                // A byte array of four or more bytes is converted from its start, a shorter array
                // gives 0, and any other value goes through GuardedConvert.
                uint mode = arr != null ? (arr.Length >= 4 ? ConvertArray.ToUInt32(arr, 0) : 0) : GuardedConvert.ToUInt32(val);
                m_deviceValueCollection[device] = new ValueCollection { SocketKnockerMode = mode };
            }

            if (--m_pending == 0)
            {
                SendDbChanged("ValuesReceived", !m_error);
            }
        }

        private void OnSocketKnockerModeWritten(IDevice device, ValueOptions vo)
        {
            if (m_freeze)
            {
                return;
            }

            ValueCollection valueCollection;
            if (vo != null && vo.Error)
            {
                m_error = true;
            }
            else if (m_deviceValueCollection.TryGetValue(device, out valueCollection))
            {
                // Marking the device as on makes a later SaveValues skip it without another read.
                valueCollection.SocketKnockerMode = SocketKnockerModeOn;
            }

            if (--m_pending == 0)
            {
                SendDbChanged("ValuesSaved", !m_error);
            }
        }

        private void StartStatusPoll()
        {
            if (m_statusTimer != null)
            {
                return;
            }
            m_statusTimer = new System.Windows.Forms.Timer();
            m_statusTimer.Interval = StatusPollInterval;
            m_statusTimer.Tick += (s, e) => ReadCbsStatus();
            m_statusTimer.Start();
        }

        private void StopStatusPoll()
        {
            if (m_statusTimer == null)
            {
                return;
            }
            // Stopping before disposing ensures no further Tick starts a status round.
            m_statusTimer.Stop();
            m_statusTimer.Dispose();
            m_statusTimer = null;
        }

        /// <summary>Starts a status round unless the last one is still open.</summary>
        private void ReadCbsStatus()
        {
            // A round stays open until every device has answered, so with a device that takes 2.5
            // s, the next two ticks are skipped.
            if (m_statusPending > 0 || m_devices.Count == 0)
            {
                return;
            }

            m_cbsStatus.Clear();
            // Counts every device, including those whose read later fails, because every callback
            // lowers the counter.
            m_statusPending = m_devices.Count;
            foreach (IDevice device in m_devices.ToArray())
            {
                IDevice d = device;
                d.ReadDeviceValue(OpCode.CbsStatus, CbsStatusNumDescr, GetValueOptions((id, val, vo) => OnCbsStatusRead(d, val, vo)));
            }
        }

        private void OnCbsStatusRead(IDevice device, object val, ValueOptions vo)
        {
            // Errors and values that are not byte arrays leave that device out of the round's
            // result.
            if (vo == null || !vo.Error)
            {
                byte[] status = val as byte[];
                if (status != null)
                {
                    m_cbsStatus[device] = status;
                }
            }

            // The event is sent only when polling is still wanted and the page is not frozen, but
            // the counter drops in every case so the next round can start.
            if (--m_statusPending == 0 && m_sendEventCbsStatus && !m_freeze)
            {
                // A copy is sent, so the Clear of the next round does not change what listeners
                // received.
                SendDbChanged("CbsStatus", new Dictionary<IDevice, byte[]>(m_cbsStatus));
            }
        }

        private void SendDbChanged(string name, object value)
        {
            dbchanged?.Invoke(name, value);
        }

        //the write op code differs from the read op code in the lowest bit
        private static OpCode WriteOpCode(OpCode readOpCode)
        {
            // Setting the lowest bit turns 0x0100 into 0x0101; an odd op code stays unchanged.
            return (OpCode)((uint)readOpCode | 1u);
        }
    }
}
