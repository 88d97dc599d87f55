/*
 * The value forwarder, through
 * which special controls read and write whole RCP+ values of one device outside the per-control
 * path. A ValueForwarderLoadTask reads every number descriptor of its values into the device's
 * value cache (it starts when it is made) and, when all have answered, calls back once on the
 * control's thread with the values and their receive counts. ValueForwarderSaveTasks writes the
 * cached values that were added per device and calls back once per device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public delegate void ValueForwarderDoneEvent(IDevice device, ValueForwarderEventArgs args);

    /// <summary>What a value written through ValueForwarderSaveTasks belongs to.</summary>
    public enum ScheduleType
    {
        None = 0,
        RecordingVCA
    }

    /// <summary>
    /// One RCP+ value to read: its op code, the number descriptors (numDescr and the count-1
    /// following ones, or a list), the answer time-out in ms and how often a failed read is
    /// repeated. Payload holds per number descriptor the data sent with the read.
    /// </summary>
    public class ForwarderValue
    {
        public const int DefaultTimeout = 5000;

        public ForwarderValue(OpCode opCode, int numDescr, uint count = 1, int timeout = DefaultTimeout, int retries = 0)
            : this(opCode, Enumerable.Range(numDescr, (int)Math.Max(count, 1u)), timeout, retries)
        {
        }

        public ForwarderValue(OpCode opCode, IEnumerable<ushort> numDescriptors, int timeout = DefaultTimeout, int retries = 0)
            : this(opCode, numDescriptors.Select(n => (int)n), timeout, retries)
        {
        }

        public ForwarderValue(OpCode opCode, IEnumerable<int> numDescriptors, int timeout = DefaultTimeout, int retries = 0)
        {
            OpCode = opCode;
            NumDesciptors = numDescriptors.ToList();
            Timeout = timeout;
            Retries = retries;
            RcpPlusValueStatus = new RcpPlusValueStatus(opCode);
        }

        private ForwarderValue(ForwarderValue source)
            : this(source.OpCode, source.NumDesciptors, source.Timeout, source.Retries)
        {
            Payload = source.Payload;
            PayloadDataType = source.PayloadDataType;
        }

        public OpCode OpCode { get; private set; }
        public ushort ID { get { return RcpPlusValue.GetRcppTagCode(OpCode); } }
        public List<int> NumDesciptors { get; private set; }
        public int Timeout { get; private set; }
        public int Retries { get; private set; }
        public Dictionary<int, object> Payload { get; set; }
        public RcppDataType PayloadDataType { get; set; }
        public RcpPlusValueStatus RcpPlusValueStatus { get; private set; }

        internal ForwarderValue Copy()
        {
            return new ForwarderValue(this);
        }
    }

    public class ValueForwarderEventArgs : EventArgs
    {
        public ValueForwarderEventArgs(Dictionary<ushort, ForwarderValue> values, bool success)
        {
            Values = values;
            Success = success;
        }

        /// <summary>The values by RCP+ tag code.</summary>
        public Dictionary<ushort, ForwarderValue> Values { get; private set; }
        public bool Success { get; private set; }
    }

    /// <summary>Counts the requests of one task and calls back once when all have answered.</summary>
    public abstract class ValueForwarderTaskBase
    {
        private readonly ValueForwarderDoneEvent m_done;
        private readonly ISynchronizeInvoke m_sync;
        private int m_open;
        private bool m_finished;

        protected ValueForwarderTaskBase(IDynControl ctrl, IDevice device, ValueForwarderDoneEvent done)
            : this(GuiSync(ctrl), device, done)
        {
        }

        /// <summary>The GUI thread a control is answered on, also a control without window (a control manager showing its slaves in its group).</summary>
        protected static ISynchronizeInvoke GuiSync(IDynControl ctrl)
        {
            return ctrl == null ? null : (ISynchronizeInvoke)ctrl.Control ?? DeviceManager.SynchronizingObject;
        }

        protected ValueForwarderTaskBase(ISynchronizeInvoke sync, IDevice device, ValueForwarderDoneEvent done)
        {
            Device = device;
            m_done = done;
            // a control's answers come on the GUI thread, also while its window is not made yet (then it cannot marshal)
            m_sync = sync is System.Windows.Forms.Control control && !control.IsHandleCreated ? DeviceManager.SynchronizingObject ?? sync : sync;
        }

        public IDevice Device { get; private set; }
        public object Tag { get; set; }
        public bool Error { get; protected set; }
        public Dictionary<ushort, ForwarderValue> Values { get; } = new Dictionary<ushort, ForwarderValue>();

        /// <summary>Stops the task: answers still coming are dropped and no callback is made.</summary>
        public void Cancel()
        {
            lock (Values) m_finished = true;
        }

        protected ValueOptions CreateValueOptions(ForwarderValue value, int numDescr, int tries)
        {
            var vo = new ValueOptions(m_sync, (id, val, o) => OnAnswer(value, numDescr, tries, o), null);
            vo.Device = Device;
            vo.ReadTimeout = value.Timeout;
            vo.WriteTimeout = value.Timeout;
            return vo;
        }

        protected void BeginRequest()
        {
            lock (Values) m_open++;
        }

        protected void EndRequest()
        {
            bool done;
            lock (Values)
            {
                m_open--;
                done = m_open <= 0 && !m_finished;
                if (done) m_finished = true;
            }
            if (done)
                m_done?.Invoke(Device, new ValueForwarderEventArgs(Values, !Error));
        }

        protected abstract void OnAnswer(ForwarderValue value, int numDescr, int tries, ValueOptions vo);
    }

    public class ValueForwarderLoadTask : ValueForwarderTaskBase
    {
        public ValueForwarderLoadTask(IDevice device, IEnumerable<ForwarderValue> values)
            : this(null, device, values, null)
        {
        }

        public ValueForwarderLoadTask(IDynControl ctrl, IDevice device, Hashtable values, ValueForwarderDoneEvent done)
            : this(ctrl, device, values.Values.OfType<ForwarderValue>(), done)
        {
        }

        public ValueForwarderLoadTask(IDynControl ctrl, IDevice device, IEnumerable<ForwarderValue> values, ValueForwarderDoneEvent done)
            : this(device, values, done, GuiSync(ctrl))
        {
        }

        /// <summary>Calls done back on the thread of sync (when given).</summary>
        public ValueForwarderLoadTask(IDevice device, IEnumerable<ForwarderValue> values, ValueForwarderDoneEvent done, ISynchronizeInvoke sync)
            : base(sync, device, done)
        {
            foreach (ForwarderValue value in values)
                Add(value);
            Start();
        }

        public void Add(ForwarderValue value)
        {
            ForwarderValue copy = value.Copy();
            Values[copy.ID] = copy;
        }

        public void Start()
        {
            List<ForwarderValue> values = Values.Values.ToList();
            BeginRequest();
            foreach (ForwarderValue value in values)
                foreach (int numDescr in value.NumDesciptors)
                    Read(value, numDescr, 0);
            EndRequest();
        }

        private void Read(ForwarderValue value, int numDescr, int tries)
        {
            BeginRequest();
            ValueOptions vo = CreateValueOptions(value, numDescr, tries);
            vo.IsReadOperation = true;
            object payload = null;
            if (value.Payload != null && value.Payload.TryGetValue(numDescr, out payload) && payload != null)
                Device.ReadDeviceValue(value.OpCode, (ushort)numDescr, payload, value.PayloadDataType, vo);
            else
                Device.ReadDeviceValue(value.OpCode, (ushort)numDescr, vo);
        }

        protected override void OnAnswer(ForwarderValue value, int numDescr, int tries, ValueOptions vo)
        {
            if (vo.Error && tries < value.Retries)
            {
                Read(value, numDescr, tries + 1);
            }
            else if (vo.Error)
            {
                Error = true;
                value.RcpPlusValueStatus.AppendEvent(RcpPlusValueEvent.ReceiveError);
                value.RcpPlusValueStatus.ErrorMessage = vo.ErrorMessage;
            }
            else
            {
                value.RcpPlusValueStatus.AppendEvent(RcpPlusValueEvent.Received);
            }
            EndRequest();
        }
    }

    /// <summary>Writes the cached values added for one device.</summary>
    public class ValueForwarderSaveTask : ValueForwarderTaskBase
    {
        private readonly List<KeyValuePair<ForwarderValue, IDynControl>> m_items = new List<KeyValuePair<ForwarderValue, IDynControl>>();

        public ValueForwarderSaveTask(IDynControl ctrl, IDevice device, ValueForwarderDoneEvent done)
            : base(ctrl, device, done)
        {
        }

        public void Add(ScheduleType type, OpCode opCode, int numDescr, IDynControl ctrl)
        {
            Add(type, opCode, numDescr, 1, ForwarderValue.DefaultTimeout, ctrl);
        }

        public void Add(ScheduleType type, OpCode opCode, int numDescr, uint count, int timeout, IDynControl ctrl)
        {
            var value = new ForwarderValue(opCode, numDescr, count, timeout > 0 ? timeout : ForwarderValue.DefaultTimeout);
            if (!Values.ContainsKey(value.ID))
                Values[value.ID] = value;
            m_items.Add(new KeyValuePair<ForwarderValue, IDynControl>(value, ctrl));
        }

        public void Start()
        {
            BeginRequest();
            foreach (var item in m_items)
            {
                RcpPlusValue cached = Device.GetDeviceValue(item.Key.OpCode);
                foreach (int numDescr in item.Key.NumDesciptors)
                {
                    BeginRequest();
                    ForwarderValue status = Values[item.Key.ID];
                    if (cached == null || !cached.TryGetValue((ushort)numDescr, out object val))
                    {
                        OnAnswer(status, numDescr, 0, new ValueOptions { Error = true });
                        continue;
                    }
                    // the write op code of the value, as the protocol manager writes (RcpPlusProtocolManager.SaveValue)
                    Device.WriteDeviceValue((OpCode)RcppDevice.ConvertOpCodeToWriteRUint((uint)item.Key.OpCode), (ushort)numDescr, val, CreateValueOptions(status, numDescr, 0));
                }
            }
            EndRequest();
        }

        protected override void OnAnswer(ForwarderValue value, int numDescr, int tries, ValueOptions vo)
        {
            if (vo.Error)
            {
                Error = true;
                value.RcpPlusValueStatus.AppendEvent(RcpPlusValueEvent.TransmitError);
                value.RcpPlusValueStatus.ErrorMessage = vo.ErrorMessage;
            }
            else
            {
                value.RcpPlusValueStatus.AppendEvent(RcpPlusValueEvent.Transmitted);
            }
            EndRequest();
        }
    }

    /// <summary>One save task per device; Start writes them all, each device answers once.</summary>
    public class ValueForwarderSaveTasks
    {
        private readonly Dictionary<IDevice, ValueForwarderSaveTask> m_tasks = new Dictionary<IDevice, ValueForwarderSaveTask>();

        public ValueForwarderSaveTasks(IDynControl ctrl, IEnumerable devices, ValueForwarderDoneEvent done)
        {
            foreach (IDevice device in devices ?? Enumerable.Empty<IDevice>())
                if (!m_tasks.ContainsKey(device))
                    m_tasks.Add(device, new ValueForwarderSaveTask(ctrl, device, done));
        }

        public ValueForwarderSaveTask this[IDevice device]
        {
            get { return m_tasks[device]; }
        }

        public void Start()
        {
            foreach (ValueForwarderSaveTask task in m_tasks.Values.ToList())
                task.Start();
        }
    }
}
