/*
 * Runs storage discovery against networked video devices one request at a time and turns each
 * device's XML report into target and volume nodes. A caller builds an IscsiDiscovery and calls
 * DoDiscovery, which copies the node and hands the object to a single static IscsiDiscoveryQueue.
 * The queue starts one PerformDiscovery at a time and starts the next one whenever the static
 * ReceivedData event fires. PerformDiscovery sends an ISCSI_CONTROL request, and its callback
 * parses the report into TargetNode and DiskNode children. It then either finishes at once or
 * starts a FormatSpanReader thread that asks for each volume's format and span. The finish paths
 * raise ReceivedData with a Status, and that event is what frees the queue for the next job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using System.Xml;


using Mivotra.StoreManagerUI.Storage;

using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Mivotra.StoreManagerUI
{
    /// <summary>
    /// This class queues discovery requests so only one iscsi discovery is peformed at a time.  Trying to 
    /// perform discoveries simultaneously causes the units to reboot in recent firmwares.  
    /// </summary>
    public class IscsiDiscoveryQueue
    {
        /// <summary>
        /// The one discovery whose request is outstanding, or null when none is. It is guarded by
        /// m_jobLock, while the waiting list m_jobs is guarded by locking the list itself.
        /// </summary>
        private IscsiDiscovery m_job;
        private List<IscsiDiscovery> m_jobs = new List<IscsiDiscovery>();
        private object m_jobLock = new object();

        public IscsiDiscoveryQueue()
        {
            // ReceivedData is static, so this handler fires when any discovery completes, not only
            // the one in m_job, and every completion frees the running slot.
            IscsiDiscovery.ReceivedData += new IscsiDiscovery.ReceivedDataEvent(IscsiDiscovery_ReceivedData);
        }

        public void Add(IscsiDiscovery discovery)
        {
            lock (m_jobs)
            {
                // Duplicates are checked only against jobs still waiting, so a discovery for the
                // IP that is currently running is still queued.
                bool discoveryAlreadyQueued = false;
                foreach (IscsiDiscovery queuedDiscovery in m_jobs)
                {
                    if (queuedDiscovery.IP == discovery.IP)
                    {
                        discoveryAlreadyQueued = true;
                    }
                }
                if (!discoveryAlreadyQueued)
                {
                    // New jobs go to the front and GetNext also takes from the front, so the most
                    // recently added IP runs first. A second request for a waiting IP is dropped
                    // rather than moved forward.
                    m_jobs.Insert(0, discovery);
                }
            }
            // Called even when nothing was added, so an idle queue starts at once; RunDiscovery
            // returns immediately if a job is already running.
            RunDiscovery();
        }
        
        /// <summary>
        /// Removes and returns the first waiting job, or null when the list is empty.
        /// </summary>
        private IscsiDiscovery GetNext()
        {
            lock(m_jobs)
            {
                if (m_jobs.Count > 0)
                {
                    IscsiDiscovery job = m_jobs[0];
                    m_jobs.RemoveAt(0);
                    return job;
                }
                return null;
            }
        }

        /// <summary>
        /// Starts the next job only if none is running. PerformDiscovery runs inside m_jobLock.
        /// Monitor locks are re-entrant, so if it raises ReceivedData synchronously, as it does for
        /// an empty IP, the handler on the same thread can still clear m_job and start the
        /// following job.
        /// </summary>
        private void RunDiscovery()
        {
            lock (m_jobLock)
            {
                if (m_job != null)
                {
                    // There is already a job running
                    return;
                }

                m_job = GetNext();
                if (m_job != null)
                {
                    m_job.PerformDiscovery();
                }
            }
        }

        /// <summary>
        /// Clearing m_job before calling RunDiscovery is what lets the next queued job start; the
        /// node and status are not used here.
        /// </summary>
        private void IscsiDiscovery_ReceivedData(IscsiNode iNode, IscsiDiscovery.Status status)
        {
            // Free up the lock on job now that its finished, and then run the next one in the queue
            lock (m_jobLock)
            {
                m_job = null;
            }

            RunDiscovery();
        }
    }

    // This class is used to discover iscsi devices.
    public class IscsiDiscovery
    {
        #region Members
        // This static class is used to queue all iSCSI discovery requests
        private static IscsiDiscoveryQueue s_queue = new IscsiDiscoveryQueue();
        /// <summary>
        /// Discoveries that are awaiting a reply or still reading format and span, grouped by
        /// m_systemConfig.ID. The static Dispose walks this table to stop their readers.
        /// </summary>
        private static Dictionary<string, ArrayList> s_runningDiscoverys = new Dictionary<string, ArrayList>();
        /// <summary>
        /// Last non-empty report string per device IP, shared by all instances. It is reused when a
        /// later reply has no usable payload.
        /// </summary>
        private static Hashtable s_iSCSIResults = new Hashtable();
        /// <summary>
        /// Handed to each FormatSpanReader, which sets it when its Read loop ends, whether the loop
        /// finished or was stopped.
        /// </summary>
        private ManualResetEvent m_finished = new ManualResetEvent(false);
        /// <summary>
        /// When false, LoadDiscovery reports Success right after parsing and skips the per-volume
        /// format and span requests.
        /// </summary>
        private bool m_requestFormatSpanInfo = true;
        private IscsiNode m_iscsiNode = null;
        private FormatSpanReader m_formatSpanReader = null;
        private ISystemConfig m_systemConfig = null;

        public enum Status
        {
            /// <summary>
            /// ErrorNotLicensed is chosen when a failed reply carries header status 64. WrongChapPW
            /// is chosen when the report marks a volume as password protected.
            /// </summary>
            Success = 0, WrongChapPW = 1, ErrorNotLicensed = 40, Error = 100
        };

        // delegate for progress
        public delegate void ProgressEvent(IscsiNode node, int progress);

        // delegate for finish reading
        public delegate void ReceivedDataEvent(IscsiNode iNode, Status status);

        #endregion
        #region Events
        // Event to get the iSCSI data
        public static event ReceivedDataEvent ReceivedData;

        // Event to get the progress
        public static event ProgressEvent Progress;
        #endregion

        #region Properties

        public string DatabaseID
        {
            get
            {
                return m_systemConfig.ID;
            }
        }

        public string IP
        {
            get
            {
                // m_iscsiNode is set only by DoDiscovery, so this property, which the queue uses
                // to drop duplicates, needs DoDiscovery to have run first.
                return m_iscsiNode.IP;
            }
        }

        /// <summary>
        /// Gets the RCPP client
        /// </summary>
        internal RcpClient RcppCLient
        {
            get
            {
                // Without a system config there is no client, and PerformDiscovery then sends
                // nothing.
                if (m_systemConfig == null)
                {
                    return null;
                }

                RcppDevice rcppDevice = m_systemConfig.Device as RcppDevice;
                return rcppDevice.Client;
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public IscsiDiscovery(bool requestFormatSpanInfo, ISystemConfig systemConfig)
        {
            m_requestFormatSpanInfo = requestFormatSpanInfo;
            m_systemConfig = systemConfig;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public static void Dispose()
        {
            // Locks the same table that PerformDiscovery and RemoveMeFromRunningDiscoverys use,
            // stops every reader still running and empties all lists. A stopped reader sets its
            // finished event but does not raise AllDataReceived, so no Success status follows.
            lock (s_runningDiscoverys)
            {
                foreach(ArrayList ar in s_runningDiscoverys.Values)
                {
                    foreach(IscsiDiscovery discovery in ar)
                    {
                        if (discovery.m_formatSpanReader != null && discovery.m_formatSpanReader.Running)
                        {
                            discovery.m_formatSpanReader.Dispose();
                        }

                    }
                    ar.Clear();
                }
                s_runningDiscoverys.Clear();
            }
        }

        /// <summary>
        /// Queues the discovery
        /// </summary>
        /// <param name="node"></param>
        public void DoDiscovery(IscsiNode node)
        {
            // A copy is stored. Target and disk nodes added during parsing go onto this copy,
            // which is the node passed to ReceivedData and Progress.
            m_iscsiNode = new IscsiNode(node);
            Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Queue discovery: ip=" + m_iscsiNode.IP);
            // Only queues; the request goes out later, when the queue calls PerformDiscovery.
            s_queue.Add(this);

        }

        public void PerformDiscovery()
        {
            // The password is read only from a SystemConfigServer. Any other config sends an empty
            // password, which gives a four-byte message.
            string chapPassword = "";
            SystemConfigServer server = m_systemConfig as SystemConfigServer;
            if (server != null)
            {
                chapPassword = server.GetValue("/system/config/iscsipassword", "");
            }

            Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Perform discovery: ip=" + m_iscsiNode.IP);

            // An empty IP fails at once with Error, raising ReceivedData synchronously so the
            // queue moves on.
            if (m_iscsiNode.IP.Length == 0)
            {
                if (null != ReceivedData)
                {
                    Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
                    ReceivedData(m_iscsiNode, Status.Error);
                }
                return;
            }

            if (RcppCLient != null)
            {
                // Registering here lets the static Dispose find this discovery. It also lets
                // RemoveMeFromRunningDiscoverys drop it when any finish path runs.
                lock (s_runningDiscoverys)
                {
                    ArrayList config = null;
                    if (!s_runningDiscoverys.TryGetValue(m_systemConfig.ID, out config))
                    {
                        config = new ArrayList();
                        s_runningDiscoverys.Add(m_systemConfig.ID, config);
                    }

                    config.Add(this);
                }

                // Build Message
                Byte[] data = new Byte[4 + chapPassword.Length];
                // Bytes 0 to 3 carry the target IP as an unsigned 32-bit value and the rest carry
                // the password, one byte per character. For a 6-character password the buffer is
                // 10 bytes.
                ConvertArray.Copy(ref data, 0, 4, ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(m_iscsiNode.IP)));
                ConvertArray.Copy(ref data, 4, chapPassword.Length, ConvertArray.FromString(chapPassword, false));
                RcpOutputStream ros = new RcpOutputStream();
                ros.write(data, 0, data.Length);

                // The instance itself is the callback context, which cbIscsiDiscovery checks so
                // that a reply meant for another discovery is ignored.
                RcppCLient.sendRequest(60000, OpCode.ISCSI_CONTROL, ros, cbIscsiDiscovery, this);
            }
            else
            {
                if (null != ReceivedData)
                {
                    Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
                    ReceivedData(m_iscsiNode, Status.Error);
                }
            }
        }


        /// <summary>
        /// Discovery request callback
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="hdr"></param>
        /// <param name="ris"></param>
        private void cbIscsiDiscovery(Object obj, MivoTra.VideoSystems.RcppNet.Abstractions.IRcpHeader hdr, RcpInputStream ris)
        {
            IscsiDiscovery discovery = obj as IscsiDiscovery;
            if (discovery != this)
            {
                // This is to say that it's not for this isics discovery object.
                // So we just do nothing.
                return;
            }

            // Any action other than 1 is treated as a reply with no fresh report. The last cached
            // report for this IP is parsed if there is one; otherwise the null report leads to
            // Error or ErrorNotLicensed.
            if (hdr.action != 1)
            {
                if (s_iSCSIResults.Contains(m_iscsiNode.IP))
                {
                    LoadDiscovery((string)(s_iSCSIResults[m_iscsiNode.IP]), hdr.status);
                }
                else
                {
                    LoadDiscovery(null, hdr.status);
                }
                return;
            }

            // Collect the discovery report;
            string s_ = ris.readString();

            // Only non-empty reports replace the cached entry, so an empty reply never erases the
            // last good one. The empty string still goes on to LoadDiscovery and fails there.
            if (s_ != "")
            {
                if (s_iSCSIResults.Contains(m_iscsiNode.IP))
                {
                    s_iSCSIResults.Remove(m_iscsiNode.IP);
                }
                s_iSCSIResults.Add(m_iscsiNode.IP, s_);
            }

            LoadDiscovery(s_, hdr.status);
        }

        /// <summary>
        /// Parses the discovery report
        /// </summary>
        /// <param name="db"></param>
        private void LoadDiscovery(string db, int hdrstatus)
        {
            // Null and empty reports both take the error path, where header status 64 is the only
            // value mapped to ErrorNotLicensed.
            bool error = false;
            if (null == db)
            {
                error = true;
            }
            else
            {
                if ("" == db)
                {
                    error = true;
                }
            }
            if (error)
            {
                RemoveMeFromRunningDiscoverys();
                if (null != ReceivedData)
                {
                    Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);

                    if (hdrstatus == 64)
                    {
                        ReceivedData(m_iscsiNode, Status.ErrorNotLicensed);
                    }
                    else
                    {
                        ReceivedData(m_iscsiNode, Status.Error);
                    }
                }

                return;
            }

            if (m_iscsiNode != null)
            {
                // Targets from an earlier parse of this node are cleared so that a repeated report
                // does not duplicate them.
                m_iscsiNode.Nodes.Clear();
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.InnerXml = db;
            }
            catch (Exception e)
            {
                Logger.Log("IscsiDiscovery", e.Message + " Received ISCSI Discovery string was:\n" + db);
                // Malformed XML is logged and then routed through the empty-report error path with
                // the same header status, so it ends as Error or ErrorNotLicensed.
                LoadDiscovery("", hdrstatus);
                return;
            }
            for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; ++i)
            {
                XmlNode tmp = doc.DocumentElement.ChildNodes[i];
                // A child is kept only if its TargetAddress text contains the device IP as a whole
                // address. A child with no TargetAddress yields an empty string and is skipped.
                if (ContainsAddress(GetTargetAddress(tmp), m_iscsiNode.IP))
                {
                    // The target is named by its position among all children of the root, skipped
                    // ones included, so the names can have gaps, for example 0 and 2.
                    TargetNode targetNode = new TargetNode(m_iscsiNode, i.ToString(), m_systemConfig.ID);

                    m_iscsiNode.Nodes.Add(targetNode);

                    for (int j = 0; j < tmp.ChildNodes.Count; ++j)
                    {
                        // Only ReportLun children hold volumes. Within them, a Volume element
                        // becomes a disk, and any other element whose text contains PASSWORD
                        // PROTECTED ends the whole discovery.
                        if (tmp.ChildNodes[j].Name != "ReportLun") continue;

                        for (int k = 0; k < tmp.ChildNodes[j].ChildNodes.Count; ++k)
                        {
                            if (tmp.ChildNodes[j].ChildNodes[k].Name == "Volume")
                            {
                                AddLun(tmp.ChildNodes[j].ChildNodes[k], targetNode);
                            }
                            else if (tmp.ChildNodes[j].ChildNodes[k].InnerText.Contains("PASSWORD PROTECTED"))
                            {
                                // Parsing stops here with WrongChapPW; targets and disks added
                                // before this point stay on the node.
                                RemoveMeFromRunningDiscoverys();
                                if (null != ReceivedData)
                                {
                                    Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
                                    ReceivedData(m_iscsiNode, Status.WrongChapPW);
                                }

                                return;

                            }
                        }
                    }
                }
            }

            try
            {
                // Get FileSystem and Span attributes
                // Now we have all or almost all data, so load the format span data
                if (m_requestFormatSpanInfo)
                {
                    // Reset so that anything waiting on m_finished blocks until the new reader's
                    // loop ends.
                    m_finished.Reset();
                    // A reader still running from an earlier load of this discovery is stopped
                    // before a new one is made.
                    if (m_formatSpanReader != null && m_formatSpanReader.Running)
                    {
                        m_formatSpanReader.Dispose();
                    }

                    if (Progress != null)
                    {
                        // The first progress value leaves room for one step per disk plus this
                        // parse step. With 3 disks it reports 100 / (1 + 3) = 25.
                        int countall = 0;
                        foreach (TargetNode tn in m_iscsiNode.TargetNodes)
                        {
                            countall += tn.GetDisks().Count;
                        }
                        // send first delta information
                        Progress(m_iscsiNode, (int)(100 / (1 + countall)));
                    }

                    if (m_formatSpanReader != null)
                    {
                        // Unsubscribing from the old reader keeps a reader that is still winding
                        // down from reporting progress or a second Success for this discovery.
                        m_formatSpanReader.AllDataReceived -= new FormatSpanReader.AllDataReceivedEvent(m_formatSpanReader_AllDataReceived);
                        m_formatSpanReader.progress -= new FormatSpanReader.ProgressEvent(m_formatSpanReader_Progress);
                    }
                    m_formatSpanReader = new FormatSpanReader(m_iscsiNode, m_finished,RcppCLient);
                    m_formatSpanReader.AllDataReceived += new FormatSpanReader.AllDataReceivedEvent(m_formatSpanReader_AllDataReceived);
                    m_formatSpanReader.progress += new FormatSpanReader.ProgressEvent(m_formatSpanReader_Progress);
                    // Read runs on its own thread because it blocks on each volume reply.
                    // ReceivedData with Success is raised from that thread once all disks are
                    // read.
                    System.Threading.Thread readerThread = new System.Threading.Thread(m_formatSpanReader.Read);
                    readerThread.Start();

                }
                else
                {
                    // Without format and span data, the discovery succeeds as soon as parsing
                    // ends.
                    SendReceivedDataFinished();
                }

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Drops this discovery from its config's list and removes the key once the list is empty,
        /// so the table holds only configs with active work. Every finish path calls it before
        /// raising ReceivedData.
        /// </summary>
        private void RemoveMeFromRunningDiscoverys()
        {
            lock (s_runningDiscoverys)
            {
                ArrayList config = null;
                if (s_runningDiscoverys.TryGetValue(m_systemConfig.ID, out config))
                {
                    if (config.Contains(this))
                    {
                        config.Remove(this);
                    }
                    if (config.Count == 0)
                    {
                        s_runningDiscoverys.Remove(m_systemConfig.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the format span reader has read all disks
        /// </summary>
        /// <param name="node"></param>
        /// <param name="reader"></param>
        private void m_formatSpanReader_AllDataReceived(IscsiNode node, FormatSpanReader reader)
        {
            SendReceivedDataFinished();
        }

        /// <summary>
        /// Shared Success path for both the immediate finish and the finish after the reader has
        /// read all disks.
        /// </summary>
        private void SendReceivedDataFinished()
        {
            RemoveMeFromRunningDiscoverys();
            if (null != ReceivedData)
            {

                Trace.WriteLine(DateTime.Now.ToString() + "," + DateTime.Now.Millisecond.ToString() + " Discovery finished: ip=" + m_iscsiNode.IP);
                ReceivedData(m_iscsiNode, Status.Success);
            }
        }

        /// <summary>
        /// Forwards the progress of the format span reader
        /// </summary>
        /// <param name="node"></param>
        /// <param name="progress"></param>
        private void m_formatSpanReader_Progress(IscsiNode node, int progress)
        {
            if (null != Progress)
            {
                Progress(node, progress);
            }
        }

        /// <summary>
        /// True when ip occurs in text without a digit directly before or after it.
        /// </summary>
        private static bool ContainsAddress(string text, string ip)
        {
            int idx = text.IndexOf(ip);
            while (idx > -1)
            {
                int end = idx + ip.Length;
                if ((idx == 0 || !Char.IsDigit(text[idx - 1])) && (end == text.Length || !Char.IsDigit(text[end])))
                {
                    return true;
                }
                idx = text.IndexOf(ip, idx + 1);
            }
            return false;
        }

        /// <summary>
        /// Gets the iscsi target address
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string GetTargetAddress(XmlNode node)
        {
            // Returns the text of the first TargetAddress child. When there is none it returns an
            // empty string, which fails every IP match in LoadDiscovery.
            for (int i = 0; i < node.ChildNodes.Count; ++i)
            {
                XmlNode n = node.ChildNodes[i];
                if (n.Name == "TargetAddress")
                {
                    return n.InnerText;
                }
            }
            return "";
        }

        /// <summary>
        /// Adds a lun
        /// </summary>
        /// <param name="node"></param>
        /// <param name="tNode"></param>
        private void AddLun(XmlNode node, TargetNode tNode)
        {
            // Child elements that are missing leave their field empty, and the four element names
            // are matched exactly.
            string lun = "";
            string size = "";
            string lockStatus = "";
            string fileSystem = "";

            for (int i = 0; i < node.ChildNodes.Count; ++i)
            {
                if (node.ChildNodes[i].Name == "Lun")
                {
                    lun = node.ChildNodes[i].InnerText;
                }
                else if (node.ChildNodes[i].Name == "SizeMB")
                {
                    size = node.ChildNodes[i].InnerText;
                }
                else if (node.ChildNodes[i].Name == "LockStatus")
                {
                    lockStatus = node.ChildNodes[i].InnerText;
                }
                else if (node.ChildNodes[i].Name == "FileSystem")
                {
                    fileSystem = node.ChildNodes[i].InnerText;
                }
            }
            if (tNode != null)
            {
                // The disk is built only when a target is given, and SizeMB is parsed as decimal
                // text into an Int32.
                DiskNode disk = new DiskNode(lun, Convert.ToInt32(size, 10), lockStatus, fileSystem, tNode, m_systemConfig.ID);

                // NotInDB is set on every disk found here before it is added to the target the
                // caller passed.
                disk.NotInDB = true;
                tNode.AddDisk(disk);
            }
        }
    }

    /// <summary>
    /// Reads the format mode and span for every disk of one node, one request at a time on a thread
    /// of its own, and signals the shared finished event when it stops.
    /// </summary>
    public class FormatSpanReader
    {
        #region Members
        private IscsiNode m_iscsiNode;
        private ManualResetEvent m_finished;
        /// <summary>
        /// Set by receiveGetFormatFsSpan after each reply, or by Dispose, to release the wait in
        /// Read.
        /// </summary>
        private ManualResetEvent m_receivedDataEvent = new ManualResetEvent(false);
        /// <summary>
        /// Each new reader takes the current value of s_thread as m_thread and then increments it,
        /// so readers are numbered 0, 1, 2 in creation order.
        /// </summary>
        private static int s_thread = 0;
        private int m_thread;
        /// <summary>
        /// True from construction, and only Dispose clears it, so Running stays true after a normal
        /// finish.
        /// </summary>
        private bool m_run = true;
        /// <summary>
        /// Static, so the Read loops of all readers run one after another, never side by side, even
        /// across devices.
        /// </summary>
        private static Object lockobject = new Object();
        public delegate void AllDataReceivedEvent(IscsiNode node, FormatSpanReader reader);
        public delegate void ProgressEvent(IscsiNode node, int progress);
        private RcpClient m_client;

        // event when all data is received
        public event AllDataReceivedEvent AllDataReceived;

        // Event to get the progress
        public event ProgressEvent progress;
        #endregion

        #region Properties
        public bool Running
        {
            get
            {
                return m_run;
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node"></param>
        /// <param name="finished"></param>
        public FormatSpanReader(IscsiNode node, ManualResetEvent finished,RcpClient client)
        {
            m_client = client;
            m_iscsiNode = node;
            m_finished = finished;
            // The constructor resets the shared finished event itself, so the event stays
            // unsignalled until this reader's Read ends.
            m_finished.Reset();
            m_thread = s_thread;
            ++s_thread;
        }

        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
            // Clearing m_run and setting the event wakes a Read that is waiting for a reply. Read
            // then sets m_finished and returns without raising AllDataReceived.
            m_run = false;
            m_receivedDataEvent.Set();
        }

        /// <summary>
        /// Thread read method.
        /// </summary>
        public void Read()
        {
            lock (lockobject)
            {
                if (!m_run)
                {
                    m_finished.Set();
                    return;
                }
                int count = 0;

                List<TargetNode> nodes = m_iscsiNode.TargetNodes;

                // count the number of all disks
                int countall = 0;
                // countall counts all disks before any request is sent, so the progress steps are
                // fixed. With 3 disks the steps are 25, 50, 75 and then 100.
                foreach (TargetNode tn in nodes)
                {
                    countall += tn.GetDisks().Count;
                }

                // iterate target nodes
                for (int n = 0; n < nodes.Count; ++n)
                {
                    TargetNode tNode = nodes[n];
                    if (tNode != null)
                    {
                        // iterate disk nodes
                        List<DiskNode> diskList = tNode.GetDisks();
                        for (int i = 0; i < diskList.Count; ++i)
                        {
                            DiskNode diskNode = diskList[i];

                            // query format and span per disc
                            if (diskNode != null && m_client != null)
                            {
                                Byte[] m3 = new Byte[4];
                                // The request body is 6 bytes: the device IP as 4 bytes, then one
                                // byte for the target ID and one for the disk ID. IDs outside 0 to
                                // 255 cannot be converted to a byte.
                                ConvertArray.Copy(ref m3, 0, 4, ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(m_iscsiNode.IP)));
                                RcpOutputStream payload = new RcpOutputStream();
                                payload.write(m3, 0, m3.Length);
                                payload.writeOctet(Convert.ToByte(tNode.NodeData.TargetId));
                                payload.writeOctet(Convert.ToByte(diskNode.GetDiskID()));
                                if (m_client != null)
                                {
                                    // The DiskNode is the callback context, so the reply updates
                                    // that disk.
                                    m_client.sendRequest(7000, OpCode.ISCSI_STORAGE_VOLUME_FORMAT, payload, receiveGetFormatFsSpan, diskNode);
                                }
                            }

                            // wait for "m_receivedDataEvent.Set();" in "receiveGetFormatFsSpan(...)"
                            m_receivedDataEvent.WaitOne();
                            // Reset after each wait so that the next disk waits for its own reply.
                            m_receivedDataEvent.Reset();

                            // send some delta progress
                            if (progress != null)
                            {
                                // count advances only while a progress handler is subscribed.
                                ++count;
                                progress(m_iscsiNode, (int)(100 * count / (1 + countall)));
                            }

                            // m_run is checked only after a disk's wait, so Dispose takes effect
                            // at the next disk boundary.
                            if (!m_run)
                            {
                                m_finished.Set();
                                return;
                            }

                        }
                    }
                }
                // done 
                m_finished.Set();
                // The final 100 comes after m_finished is set and before AllDataReceived, which
                // leads to the Success status.
                if (progress != null)
                {
                    progress(m_iscsiNode, 100);
                }
                if (AllDataReceived != null)
                {
                    AllDataReceived(m_iscsiNode, this);
                }
            }
        }
        private void receiveGetFormatFsSpan(object obj, MivoTra.VideoSystems.RcppNet.Abstractions.IRcpHeader hdr, RcpInputStream ris)
        {
            DiskNode tmp = obj as DiskNode;

            try
            {
                // The event is set after parsing, so Read moves on only once this reply is
                // parsed. Only status 0 with action 1 carries fields; otherwise SetSpan is not
                // called.
                if (tmp != null && hdr.status == 0 && hdr.action == 1)
                {
                    ris.readULong(); // ULongByteArray Connected;
                    ris.readOctet(); // byte  Disk-ID;
                    ris.readOctet(); // byte Volume-ID;
                    // The reads skip the connection value and the disk and volume IDs, then take a
                    // 16-bit format mode and a 32-bit span, in the order the reply lays them out.
                    UInt16 formatMode = ris.readUShort();    // byte Volume export Mode     
                    UInt32 span = ris.readULong(); // ULongByteArray volume-span;

                    tmp.SetSpan(formatMode, span);
                }
            }
            finally
            {
                // wake up and continue with next lun
                m_receivedDataEvent.Set();
            }
        }


    }
}
