using System;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using ValueResponseEvent = Britetec.VidosLite.ConfigManager.Resources.Devices.Device.ValueResponseEvent;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Options and answer path of one value read or write: the device fills Device, CommandID,
    /// Status and Value and calls SendResponse or SendError, which hand the answer to the callback
    /// (on the thread of Sync when one is given).
    /// </summary>
    public class ValueOptions
    {
        /// <summary>Status values set by the device layer besides the RCP+ status codes.</summary>
        public static class DataStatus
        {
            public const int bcTimeout = 257;
        }

        public ValueResponseEvent Callback { get; set; }
        public ISynchronizeInvoke Sync { get; set; }
        public object Tag { get; set; }

        /// <summary>Tag as text (null without a tag).</summary>
        public string sTag => Tag?.ToString();
        public object ProtocolManagerTag { get; set; }
        public IDevice Device { get; set; }
        public string CommandID { get; set; }
        public object Value { get; set; }
        public int Status { get; set; }
        private bool m_error;

        /// <summary>The answer is an error: set by SendError, or an error text set by the device layer.</summary>
        public bool Error
        {
            get { return m_error || !string.IsNullOrEmpty(ErrorMessage); }
            set { m_error = value; }
        }
        public string ErrorMessage { get; set; }
        public bool IsReadOperation { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public uint SessionID { get; set; }
        public int StreamID { get; set; }
        public ushort ConfBicomCommandNumDescr { get; set; }
        /// <summary>A number the caller hands along with the request (set with IntTag).</summary>
        public int iTag { get; set; }

        public ValueOptions()
        {
        }

        public ValueOptions(ValueResponseEvent callback, object tag = null)
        {
            Callback = callback;
            Tag = tag;
        }

        /// <summary>
        /// The answer goes to the thread of sync when it is an ISynchronizeInvoke (a control), and
        /// to the control's ValueResponse when it is a layout control.
        /// </summary>
        public ValueOptions(object sync, object tag = null)
        {
            Sync = sync as ISynchronizeInvoke;
            Tag = tag;
            if (sync is DynLayout.IDynControl control)
            {
                Callback = control.ValueResponse;
            }
        }

        public ValueOptions(object sync, ValueResponseEvent callback, object tag)
            : this(callback, tag)
        {
            Sync = sync as ISynchronizeInvoke;
        }

        /// <summary>Copy of the callback, thread, tags and timeouts of another request, without its answer.</summary>
        public ValueOptions(ValueOptions vo)
        {
            if (vo != null)
            {
                Callback = vo.Callback;
                Sync = vo.Sync;
                Tag = vo.Tag;
                ProtocolManagerTag = vo.ProtocolManagerTag;
                Device = vo.Device;
                IsReadOperation = vo.IsReadOperation;
                ReadTimeout = vo.ReadTimeout;
                WriteTimeout = vo.WriteTimeout;
                SessionID = vo.SessionID;
                StreamID = vo.StreamID;
                ConfBicomCommandNumDescr = vo.ConfBicomCommandNumDescr;
                iTag = vo.iTag;
            }
        }

        public static ValueOptions ReadValueOptions()
        {
            return new ValueOptions { IsReadOperation = true };
        }

        /// <summary>The answer is handed on the thread that receives it (no Sync). Returns this.</summary>
        public ValueOptions NoSync()
        {
            Sync = null;
            return this;
        }

        /// <summary>Sets iTag. Returns this.</summary>
        public ValueOptions IntTag(int tag)
        {
            iTag = tag;
            return this;
        }

        /// <summary>Sets the BiCom command's number descriptor (ConfBicomCommandNumDescr). Returns this.</summary>
        public ValueOptions BicomNumDescr(ushort numDescr)
        {
            ConfBicomCommandNumDescr = numDescr;
            return this;
        }

        /// <summary>Hands the value to the callback. Returns false when there is no callback.</summary>
        public bool SendResponse(object val = null, string commandID = null)
        {
            Value = val;
            if (commandID != null)
            {
                CommandID = commandID;
            }
            return Send();
        }

        public bool SendError(int status = -1, string message = "")
        {
            Error = true;
            Status = status;
            ErrorMessage = message;
            return Send();
        }

        private bool Send()
        {
            ValueResponseEvent callback = Callback;
            if (callback == null)
            {
                return false;
            }
            // a control's answer comes on the GUI thread, also while its window is not made yet (then it cannot marshal)
            ISynchronizeInvoke sync = Sync is System.Windows.Forms.Control control && !control.IsHandleCreated ? DeviceManager.SynchronizingObject ?? Sync : Sync;
            if (sync != null && sync.InvokeRequired)
            {
                sync.BeginInvoke(callback, new object[] { CommandID, Value, this });
            }
            else
            {
                callback(CommandID, Value, this);
            }
            return true;
        }
    }
}
