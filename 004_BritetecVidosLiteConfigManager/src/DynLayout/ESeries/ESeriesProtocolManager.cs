/*
 * Handles the "eseries:" protocol by stamping each read or write ValueOptions with a tag that
 * holds the requesting control and any value to write, along with the command id and direction. It
 * sends the options to every iSCSI device among the targets, using the resource view's targets
 * when none are given. Each device after the first gets its own new ValueOptions, so the Device
 * set at dispatch is not shared. The I/O timeout is extended to the latest estimated end time
 * found among tagged entries in a static progress list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.ESeries
{
    public class ESeriesProtocolManager : ProtocolManager
    {
        /// <summary>
        /// The static list is shared by all instances and locked while the timeout is computed.
        /// </summary>
        static List<ValueOptions> m_progressList = new List<ValueOptions>();

        public override string Protocol
        {
            get
            {
                return "eseries:";
            }
        }

        public override int IoTaskTimeout(uint SID)
        {
            if (m_progressList == null) return 0;
            lock (m_progressList)
            {
                // Example: a base timeout of 5000 ms and a latest estimated end 8 s from now give
                // 8000. An empty list, or an end time already past, keeps the base timeout.
                int timeOut = base.IoTaskTimeout(SID);
                IEnumerable<ValueOptionTag> tags = m_progressList.Where(vo => vo.ProtocolManagerTag is ValueOptionTag).Select(vo => vo.ProtocolManagerTag).Cast<ValueOptionTag>();
                TimeSpan waiting = TimeSpan.Zero;
                if (tags.Count() > 0)
                {
                    DateTime maxStartTime = tags.Select(tag => tag.EstimatedRequestEndTime).Max();
                    waiting = maxStartTime - DateTime.Now;
                }
                int waitingMs = (int)waiting.TotalMilliseconds;
                return waitingMs > 0 && waitingMs > timeOut ? waitingMs : timeOut;
            }
        }

        public ESeriesProtocolManager(IResourceView resourceView)
            : base(resourceView)
        {
        }
        public override void LoadValue(string id,
                                       ValueOptions vo,
                                       IIoTarget targets,
                                       IDynControl dynControl = null)
        {
            // The tag replaces any earlier tag on these options.
            vo.ProtocolManagerTag = new ValueOptionTag(dynControl);

            vo.CommandID = id;
            vo.IsReadOperation = true;
            Execute(vo, targets);
        }

        public override void SaveValue(object val,
                                       string id,
                                       ValueOptions vo,
                                       IIoTarget targets,
                                       IDynControl dynControl = null)
        {
            // The value to write is kept in the tag rather than on the options themselves.
            vo.ProtocolManagerTag = new ValueOptionTag(dynControl, val);

            vo.CommandID = id;
            vo.IsReadOperation = false;
            Execute(vo, targets);
        }

        void Execute(ValueOptions vo, IIoTarget targets)
        {
            if (targets == null)
            {
                targets = m_resourceView.Targets;
            }

            // The first iSCSI device gets the passed options. Each later one gets a new
            // ValueOptions built from them, so setting Device at dispatch affects only that
            // object.
            bool useClone = false;
            foreach (IDevice dev in targets.Devices)
            {
                if (dev is IscsiDevice iscsiDev)
                {
                    if (useClone)
                    {
                        vo = new ValueOptions(vo);
                    }
                    useClone = true;
                    Execute(vo, iscsiDev);
                }
                else
                {
                    // Each non-iSCSI device reports error -1 with empty text through the current
                    // options.
                    vo.SendError(-1, "");
                    //No iscsi device...so nothing to do
                }
            }
        }

        void Execute(ValueOptions vo, IscsiDevice dev)
        {
            vo.Device = dev;
            dev.Driver.Execute(vo);
        }

        internal class ValueOptionTag
        {
            /// <summary>
            /// Both times default to MinValue, so the value is 0 until they are set.
            /// </summary>
            internal int EstimatedExecutionTimeMs { get => (int)(EstimatedRequestEndTime - RequestStartTime).TotalMilliseconds; }
            internal DateTime RequestStartTime = DateTime.MinValue;
            internal DateTime EstimatedRequestEndTime = DateTime.MinValue;
            internal IDynControl Control;
            internal object Value;
            internal bool ReadDone;
            internal bool DelayExecution;
            internal int TaskTime;

            public ValueOptionTag(IDynControl ctrl, object val = null)
            {
                Control = ctrl;
                Value = val;
            }
        }
    }
}
