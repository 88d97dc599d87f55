/*
 * Turns recording-status readings from a set of devices into per-camera target details, a tooltip
 * summary, a per-device grid of LED states and a status icon, and hands each result to an
 * IRecordingStatusControl parent. SetParent must come first, then Initiate. Initiate builds one
 * LED grid per device and sizes the parent's LEDs. On the newer firmware path it also creates a
 * RecordingStatus reader whose StatusRead, ReadDone and span-switch events drive the rest.
 * CheckStatus is the polling entry point: it refreshes storage mediums and scheduler state, then
 * either starts an asynchronous read whose results arrive in OnStatusRead and OnStatusReadBase, or
 * on the older path checks partition state values directly. The LED grids are shared between the
 * reader callbacks and public readers and are guarded by locking the dictionary, while the icon,
 * tooltip and running counter are plain fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RecordingStatusLogic
    {
        /// <summary>
        /// Holds the tooltip built by the most recent OnStatusReadBase call. Each call replaces the
        /// whole text rather than appending to it, and CheckStatus and the Clear methods empty it.
        /// </summary>
        private string m_toolTipText = "";
        /// <summary>
        /// Exposes the last id chosen by SetIcon. Setting it directly changes only the stored id,
        /// so a later SetIcon with that same id returns early and neither updates the icon name nor
        /// notifies the parent.
        /// </summary>
        public ImageId ImageId
        {
            get { return m_id; }
            set { m_id = value; }
        }
        private DisplayModeEn m_displayMode;
        /// <summary>
        /// The setter forwards the mode to the parent at once, so SetParent must have been called
        /// first or this throws NullReferenceException. The mode decides whether SetIcon updates
        /// the icon name and whether OnStatusReadBase computes LED states.
        /// </summary>
        public DisplayModeEn DisplayMode
        {
            get { return m_displayMode; }
            set 
            { 
                m_displayMode = value; 
                m_parentControl.DisplayModeParent = m_displayMode;
            }
        }

        /// <summary>
        /// One grid per device, indexed [recording index, camera number - 1]; Initiate sizes each
        /// grid as 2 by the device's video input count. Every access in this class locks this
        /// dictionary instance, because status callbacks write it while GetLedStatusCount and the
        /// aggregation loops read it.
        /// </summary>
        private Dictionary<IDevice, Byte[,]> m_ledBarStatus = new Dictionary<IDevice, byte[,]>();
        public Dictionary<IDevice, Byte[,]> LedBarStatus
        {
            get { return m_ledBarStatus; }
            set { m_ledBarStatus = value; }
        }
        public string ToolTipText
        {
            get { return m_toolTipText; }
            set { m_toolTipText = value; }
        }
        /// <summary>
        /// Collects one line per device from OnSpanSwitch. RestartRecording empties it before each
        /// restart, so only that restart's results accumulate.
        /// </summary>
        private string m_toolTipNotifier = "";
        /// <summary>
        /// Initiate sets this to true only when the targets hold at most 32 cameras. While it is
        /// false, no tooltip text or span-switch notes are built.
        /// </summary>
        private bool m_toolTipEnabled = true;
        public bool ToolTipEnabled { get { return m_toolTipEnabled; } }
        public string ToolTipNotifier
        {
            get { return m_toolTipNotifier; }
            set { m_toolTipNotifier = value; }
        }
        /// <summary>
        /// Color per LedStatusEn value, filled in the constructor and indexed by casting the enum
        /// to int, so every value used must be below the array length of 7.
        /// </summary>
        private Color[] m_ledColor = new Color[7];
        public Color[] LedColor { get { return m_ledColor; } }
        /// <summary>
        /// LedCols counts recording streams and LedRows counts cameras, matching the two dimensions
        /// of the device grids. Initiate overwrites both from the first device when in LED bar
        /// mode.
        /// </summary>
        private int m_ledCols = 2;
        public int LedCols
        {
            get { return m_ledCols; }
            set { m_ledCols = value; }
        }
        private int m_ledRows = 4;

        public int LedRows
        {
            get { return m_ledRows; }
            set { m_ledRows = value; }
        }
        private string m_currentIconName = "";
        private string m_currentIconExt = "";
        /// <summary>
        /// When true, OnStatusReadBase folds every LED cell of every device into one overall status
        /// instead of filling the per-cell array.
        /// </summary>
        private bool m_cumulativeLED = false;

        public bool CumulativeLED
        {
            get { return m_cumulativeLED; }
            set { m_cumulativeLED = value; }
        }
        public string CurrentIconName
        {
            get { return m_currentIconName; }
            set { m_currentIconName = value; }
        }
        public string CurrentIconExt
        {
            get { return m_currentIconExt; }
            set { m_currentIconExt = value; }
        }
        /// <summary>
        /// The reader created by Initiate on the newer firmware path. CheckStatus and
        /// RestartRecording use it only while m_fw40 is true.
        /// </summary>
        private RecordingStatus m_recStatus;
        public RecordingStatus RecStatus
        {
            get { return m_recStatus; }
            set { m_recStatus = value; }
        }
        private bool m_update = false;
        public bool Update
        {
            get { return m_update; }
            set { m_update = value; }
        }
        /// <summary>
        /// Selects the status path: true uses the asynchronous RecordingStatus reader, false reads
        /// partition state values directly in CheckRunningStatus.
        /// </summary>
        private bool m_fw40 = false;
        public bool Fw40
        {
            get { return m_fw40; }
            set { m_fw40 = value; }
        }
        /// <summary>
        /// Set by CheckStatus when any camera has a recording running on a recording index that
        /// m_recordingMask includes.
        /// </summary>
        private bool m_schedulerRunning = false;
        /// <summary>
        /// Bit mask tested against each RecordingIndex value cast to int. Recordings whose index
        /// shares no bit with it are counted as other recordings and left out of the tooltip.
        /// Initiate overwrites the mask on every call, even when it returns early.
        /// </summary>
        private int m_recordingMask = 3; // Dual
        /// <summary>
        /// Counts RUNNING entries seen across status callbacks since the last reset. CheckStatus
        /// and Initiate reset it to zero, so it adds up over all devices of one read cycle.
        /// </summary>
        private int m_recordingsRunning = 0;
        /// <summary>
        /// Bit set of storage locations per device, built by CheckStatus and cast to StorageMedium
        /// when an error string is formatted.
        /// </summary>
        private Dictionary<IDevice, int> m_mediums = new Dictionary<IDevice, int>();
        /// <summary>
        /// Per recording index, holds one TargetInfo per device and camera pair. Entries are kept
        /// across reads and updated in place by OnStatusRead; this class only ever adds entries.
        /// </summary>
        public Dictionary<RecordingStatus.RecStatus.RecordingIndex, List<TargetInfo>> TargetInfosForRecordings = new Dictionary<RecordingStatus.RecStatus.RecordingIndex, List<TargetInfo>>();

        /// <summary>
        /// Describes one camera's recording on one device: a display status, the target it records
        /// to and its data rate.
        /// </summary>
        public class TargetInfo
        {
            public enum Property { Target, Status, Datarate }

            private string m_target = string.Empty;
            private string m_status = string.Empty;
            private UInt32 m_dataRate;

            public byte Camera;
            public IDevice Device;

            public TargetInfo(IDevice dev, byte cam)
            {
                Device = dev;
                Camera = cam;
            }

            public string Target
            {
                get { return m_target; }
                set { m_target = value; }
            }
            public string Status
            {
                get { return m_status; }
                set { m_status = value; }
            }
            public UInt32 Datarate
            {
                get { return m_dataRate; }
                set { m_dataRate = value; }
            }

            /// <summary>
            /// Equality uses only Device and Camera, so IndexOf in OnStatusRead finds the stored
            /// entry for a camera even when its status, target or rate differ.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is TargetInfo))
                {
                    return false;
                }
                return (obj as TargetInfo).Device == Device && (obj as TargetInfo).Camera == Camera;
            }

            /// <summary>
            /// Combines the same two fields that Equals compares, so equal entries hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return Device.GetHashCode() + Camera;
            }
        }

        public int Cnt;
        /// <summary>
        /// Last multipath state per device. A status read that carries none reuses the cached
        /// value.
        /// </summary>
        private Dictionary<IDevice, ConfIscsiMultipathState> m_iscsiMultipathState = new Dictionary<IDevice, ConfIscsiMultipathState>();

        private IIoTarget m_devices;
        /// <summary>
        /// Camera numbers whose recordings affect LEDs and the tooltip; an empty list means every
        /// camera is included.
        /// </summary>
        private List<int> m_cameraFilter;
        public List<int> CameraFilter
        {
            get { return m_cameraFilter; }
            set { m_cameraFilter = value; }
        }

        private IRecordingStatusControl m_parentControl;

        /// <summary>
        /// Must be called before any member that notifies the parent, since the control reference
        /// is dereferenced without a null check.
        /// </summary>
        public void SetParent(IRecordingStatusControl parent)
        {
            m_parentControl = parent;
        }

        /// <summary>
        /// Unknown and Inactive share the same grey, so those two states look alike on the LED bar.
        /// The constructor also starts the filter with room for 8 entries and shows the idle icon.
        /// </summary>
        public RecordingStatusLogic()
        {
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.Unknown] = Color.FromArgb(255, 0xbf, 0xbf, 0xbf);
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.Inactive] = Color.FromArgb(255, 0xbf, 0xbf, 0xbf);
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.Recording] = Color.FromArgb(255, 0x24, 0xb3, 0x64);
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.Error] = Color.Red;
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.SchedulerActive] = Color.Yellow;
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.MultiPath] = Color.DarkOrange;
            m_ledColor[(int)Britetec.VidosLite.ConfigManager.RcppTools.LedStatusEn.Multiple] = Color.Brown;
            m_cameraFilter = new List<int>(8);
            m_currentIconName = "recstate_idle";
            m_currentIconExt = ".gif";
        }

        /// <summary>
        /// Handles StatusRead from the reader. It refreshes the TargetInfo entry for each real
        /// camera, then passes the same request on to OnStatusReadBase for LEDs and the tooltip. It
        /// returns before either step when the device lacks a recording manager or capabilities, so
        /// that device gets no GUI update for this read.
        /// </summary>
        private void OnStatusRead(RecordingStatus.RequestTag rt)
        {
            if (rt.device.RecordingManager == null)
                return;

            if (rt.device.Capabilities == null)
                return;

            // Whether the device's scheduler is running. A RUNNING entry counts as recording only
            // when this is true and its data rate is nonzero; otherwise it shows as scheduler
            // active.
            bool recordingRunning = rt.device.RecordingManager.RecordingRunning();
            int count = rt.device.Capabilities.RecordingStreamCount;
            foreach (RecordingStatus.RecStatus rs in rt.recStatus)
            {
                // Camera 0x00 entries are skipped here. Entries with 0xff are also skipped here,
                // and OnStatusReadBase reports them as a camera whose state could not be read.
                if (rs.camera != 0x00 && rs.camera != 0xff)
                {
                    // The new object serves as a lookup key. If an equal entry already exists for
                    // this recording index, the stored instance is used instead, so the update
                    // lands on it.
                    TargetInfo targetInfo = new TargetInfo(rt.device, rs.camera);
                    if (TargetInfosForRecordings.ContainsKey(rs.recIdx))
                    {
                        int targetInfoIndex = TargetInfosForRecordings[rs.recIdx].IndexOf(targetInfo);
                        if (targetInfoIndex != -1)
                        {
                            targetInfo = TargetInfosForRecordings[rs.recIdx][targetInfoIndex];
                        }
                        else
                        {
                            TargetInfosForRecordings[rs.recIdx].Add(targetInfo);
                        }
                    }
                    else
                    {
                        TargetInfosForRecordings.Add(rs.recIdx, new List<TargetInfo>());
                        TargetInfosForRecordings[rs.recIdx].Add(targetInfo);
                    }
                    // Error, offline and switched-off pending entries get an Unknown target and a
                    // zero rate instead of span details.
                    bool readTargets = true;
                    switch (rs.status)
                    {
                        case RecordingStatus.RecStatus.Status.RUNNING:
                            if(recordingRunning && rs.datarate > 0)
                            {
                                targetInfo.Status = "Recording";
                            }
                            else
                            {
                                targetInfo.Status = "Scheduler active";
                            }
                            break;
                        case RecordingStatus.RecStatus.Status.ERROR:
                            targetInfo.Status = "Error";
                            if (rs.error != RecordingStatus.RecStatus.Error.ERR_NONE)
                            {
                                int medium = -1;
                                m_mediums.TryGetValue(rt.device, out medium);
                                // When the device has no medium entry, TryGetValue sets medium to
                                // 0, so the -1 start value is not what reaches GetErrorString.
                                targetInfo.Status += ": " + rs.error.GetErrorString((StorageMedium)medium);
                            }
                            readTargets = false;
                            break;
                        case RecordingStatus.RecStatus.Status.IDLE:
                            targetInfo.Status = "Idle";
                            break;
                        case RecordingStatus.RecStatus.Status.PENDING:
                            // A PENDING entry whose span is zero is shown as Off rather than
                            // Pending.
                            var span = rs.currentRecSpan;
                            if (span.IsZero())
                            {
                                targetInfo.Status = "Off";
                                readTargets = false;
                            }
                            else
                            {
                                targetInfo.Status = "Pending";
                            }
                            break;
                        case RecordingStatus.RecStatus.Status.OFFLINE:
                            targetInfo.Status = "Offline";
                            readTargets = false;
                            break;
                    }
                    if (readTargets)
                    {
                        // The target reads as address, target index and LUN from the current
                        // recording span, separated by backslashes.
                        targetInfo.Target = string.Format("{0}\\{1}\\{2}",
                            NetUtil.GetIpAddressString(rs.currentRecSpan.ip),
                            rs.currentRecSpan.targetIdx, rs.currentRecSpan.lun);
                        targetInfo.Datarate = rs.datarate;
                    }
                    else
                    {
                        targetInfo.Target = "Unknown";
                        targetInfo.Datarate = 0;
                    }
                }
            }
            OnStatusReadBase(rt);
        }
        /// <summary>
        /// Builds the tooltip for one device's read and writes each camera's LED state into that
        /// device's grid. In LED bar mode it then merges the grids of all devices into either one
        /// overall status or a rows-by-cols array for OnStatusReadGUI. The tooltip is rebuilt from
        /// scratch on each call, so with several devices it shows the device read last. This method
        /// only ever moves the icon to REC.
        /// </summary>
        private void OnStatusReadBase(RecordingStatus.RequestTag rt)
        {
            Int32 displayCount = 0;
            Int32 otherCount = 0;

            LedStatusEn overallStatus = LedStatusEn.Unknown;
            // Indexed [camera, recording stream], the transpose of the device grids. Outside LED
            // bar mode, and in cumulative mode, it reaches the parent with every cell 0.
            Int32[,] status = new Int32[m_ledRows, m_ledCols];

            if (rt.device.RecordingManager == null)
                return;

            // Caches the multipath state when this read supplied one, so later reads without it
            // keep the last known state.
            if (rt.iscsiMultipathState != null)
            {
                if (!m_iscsiMultipathState.ContainsKey(rt.device))
                {
                    m_iscsiMultipathState.Add(rt.device, rt.iscsiMultipathState);
                }
                else
                {
                    m_iscsiMultipathState[rt.device] = rt.iscsiMultipathState;
                }
            }

            ConfIscsiMultipathState multipathState = null;
            m_iscsiMultipathState.TryGetValue(rt.device, out multipathState);

            if (m_toolTipEnabled)
            {
                StringBuilder toolTipText = new StringBuilder();
                bool recordingRunning = rt.device.RecordingManager.RecordingRunning();

                toolTipText.Append("\n");
                toolTipText.Append(RecordingStatus.tr("Device:"));
                toolTipText.Append(" ");
                toolTipText.Append(rt.device.URL.ID);
                if (recordingRunning)
                {
                    toolTipText.Append(" ");
                    toolTipText.Append(RecordingStatus.tr("(scheduler active)"));
                }
                toolTipText.Append("\n");
                // With fewer than two recording streams, only primary or running entries are
                // listed; with two or more, every entry is.
                bool secCount = rt.device.Capabilities.RecordingStreamCount < 2;
                foreach (RecordingStatus.RecStatus rs in rt.recStatus)
                {
                    if (!secCount || rs.recIdx == RecordingStatus.RecStatus.RecordingIndex.PRIMARY || rs.status == RecordingStatus.RecStatus.Status.RUNNING)
                    { 
                        if (rs.camera != 0x00)
                        {
                            if (rs.camera == 0xff)
                            {
                                toolTipText.Append(" ");
                                toolTipText.Append(RecordingStatus.tr("Could not read state of a camera.\n"));
                                displayCount++;
                            }
                            else
                            {
                                String ip = NetUtil.GetIpAddressString(rs.currentRecSpan.ip);
                                ConfIscsiMultipathStateGroup singleMultipathState = null;
                                if (multipathState != null)
                                {
                                    // Picks the first group with multipath support whose main path
                                    // address equals this span's address but whose connected
                                    // address differs. A running recording on such a span gets the
                                    // MultiPath LED and a Multipath line in the tooltip.
                                    foreach (ConfIscsiMultipathStateGroup s in multipathState.Groups)
                                    {
                                        if (s.MultipathSupport && s.MainPathIP == ip && s.ConnectedIP != ip)
                                        {
                                            singleMultipathState = s;
                                            break;
                                        }
                                    }
                                }

                                // An empty filter admits every camera; otherwise only listed
                                // camera numbers reach the LED and tooltip steps.
                                if (m_cameraFilter.Count == 0 || m_cameraFilter.Contains(rs.camera))
                                {
                                    LedStatusEn LedStatus = LedStatusEn.Inactive;
                                    switch (rs.status)
                                    {
                                        case RecordingStatus.RecStatus.Status.RUNNING:
                                            if (recordingRunning && rs.datarate > 0)
                                            {
                                                if (singleMultipathState == null)
                                                {
                                                    LedStatus = LedStatusEn.Recording;
                                                }
                                                else
                                                {
                                                    LedStatus = LedStatusEn.MultiPath;
                                                }
                                            }
                                            else
                                            {
                                                LedStatus = LedStatusEn.SchedulerActive;
                                            }
                                            break;
                                        case RecordingStatus.RecStatus.Status.ERROR:
                                            LedStatus = LedStatusEn.Error;
                                            break;
                                        case RecordingStatus.RecStatus.Status.OFFLINE:
                                        case RecordingStatus.RecStatus.Status.IDLE:
                                        case RecordingStatus.RecStatus.Status.PENDING:
                                            LedStatus = LedStatusEn.Inactive;
                                            break;
                                    }

                                    lock (m_ledBarStatus)
                                    {
                                        // Only devices with a grid, and camera numbers up to the
                                        // video input count, are written. recNo is 0 for PRIMARY
                                        // and camNo turns camera 1 into column 0, so camera 3 on
                                        // the primary recording lands at [0, 2].
                                        if (m_ledBarStatus.ContainsKey(rt.device) && rs.camera <= rt.device.Capabilities.VideoInputCount)
                                        {
                                            int recNo = (int)rs.recIdx - (int)RecordingStatus.RecStatus.RecordingIndex.PRIMARY;
                                            int camNo = rs.camera - 1;

                                            // continue jumps to the next status entry, so an entry
                                            // outside the grid is also left out of the running
                                            // count and the tooltip.
                                            if (m_ledBarStatus[rt.device].GetLength(0) <= recNo)
                                                continue;
                                            if (m_ledBarStatus[rt.device].GetLength(1) <= camNo)
                                                continue;

                                            m_ledBarStatus[rt.device][recNo, camNo] = (byte)LedStatus;
                                        }
                                    }

                                    // OFFLINE entries update the LED but add nothing to the
                                    // tooltip and are not counted.
                                    if (rs.status == RecordingStatus.RecStatus.Status.RUNNING)
                                    {
                                        m_recordingsRunning++;
                                    }
                                    else if (rs.status == RecordingStatus.RecStatus.Status.OFFLINE)
                                    {
                                        continue;
                                    }

                                    // An entry with a zero data rate and no error adds no tooltip
                                    // line and does not count as displayed, though its LED is
                                    // already set.
                                    if (rs.datarate != 0x00 || rs.error != RecordingStatus.RecStatus.Error.ERR_NONE)
                                    {
                                        // Indexes outside m_recordingMask are only counted, so the
                                        // tooltip can say Other recording only when nothing else
                                        // was shown.
                                        if (((int)rs.recIdx & m_recordingMask) == 0)
                                        {
                                            otherCount++;
                                            continue;
                                        }
                                        var span = rs.currentRecSpan;
                                        var isSpanZero = span.IsZero();
                                        // isPendingZero marks the same switched-off case that
                                        // OnStatusRead labels Off.
                                        var isPendingZero = rs.status == RecordingStatus.RecStatus.Status.PENDING && isSpanZero;
                                        // Primary recordings, and any recording on a multipath
                                        // span, first get a header line with backup and multipath
                                        // details before the per-recording line.
                                        if (rs.recIdx == RecordingStatus.RecStatus.RecordingIndex.PRIMARY || singleMultipathState != null)
                                        {
                                            if (rt.device.Camera.Count() > 1)
                                            {
                                                toolTipText.Append(" ");
                                                toolTipText.Append(RecordingStatus.tr("Camera"));
                                                toolTipText.Append(" ");
                                                toolTipText.Append(rs.camera);
                                            }
                                            // The backup recording status is added only for
                                            // primary entries on devices whose capabilities report
                                            // buffered recording, with each link in the chain
                                            // checked for null first.
                                            if (rs.recIdx == RecordingStatus.RecStatus.RecordingIndex.PRIMARY
                                              && rt.device.RcppDeviceClass != null
                                              && rt.device.RcppDeviceClass.ConfDeviceCapabilities != null
                                              && rt.device.RcppDeviceClass.ConfDeviceCapabilities.Recorder.BufferedRecording)
                                            {
                                                toolTipText.Append(" \t");
                                                toolTipText.Append(RecordingStatus.BackupRecStatus.ANRstatus(rt.backupRecStatus, rs.camera));
                                            }
                                            // The multipath connection state is shown only for a
                                            // healthy, active span: no error, not switched off and
                                            // not offline.
                                            if (singleMultipathState != null && rs.error == RecordingStatus.RecStatus.Error.ERR_NONE
                                                && !isPendingZero && rs.status != RecordingStatus.RecStatus.Status.OFFLINE)
                                            {
                                                toolTipText.Append(" \t");
                                                toolTipText.Append(RecordingStatus.tr("Multipath: "));
                                                toolTipText.Append(string.Format(" {0} {1}", singleMultipathState.ConnectionStateString(), singleMultipathState.ConnectedIP));
                                            }
                                            toolTipText.Append(" \n");
                                        }
                                        if (rt.device.Camera.Count() > 1)
                                        {
                                            toolTipText.Append(" ");
                                            toolTipText.Append(RecordingStatus.tr("Camera"));
                                            toolTipText.Append(" ");
                                            toolTipText.Append(rs.camera);
                                        }
                                        toolTipText.Append(" \t[");
                                        toolTipText.Append(RecordingStatus.RecStatus.RecordingIdxToString(rs));
                                        toolTipText.Append("] \t");
                                        if (rs.error != RecordingStatus.RecStatus.Error.ERR_NONE)
                                        {
                                            toolTipText.Append(RecordingStatus.tr("Error:"));
                                            toolTipText.Append(" ");
                                            int medium = -1;
                                            m_mediums.TryGetValue(rt.device, out medium);
                                            toolTipText.Append(rs.error.GetErrorString((StorageMedium)medium));
                                        }
                                        else if (isPendingZero)
                                        {
                                            toolTipText.Append(RecordingStatus.tr("Off"));
                                        }
                                        else
                                        {
                                            toolTipText.Append(RecordingStatus.RecStatus.StatusToString(rs.status));
                                            if (rs.status != RecordingStatus.RecStatus.Status.OFFLINE)
                                            {
                                                // A space separates the status word from the address
                                                // only when the span is set.
                                                if (!isSpanZero) toolTipText.Append(" ");
                                                toolTipText.Append(ip);
                                                toolTipText.Append("\\");
                                                toolTipText.Append(rs.currentRecSpan.targetIdx);
                                                toolTipText.Append("\\");
                                                // The LUN is padded to three digits, so LUN 7 prints
                                                // as 007.
                                                toolTipText.Append(rs.currentRecSpan.lun.ToString().PadLeft(3, '0'));
                                                toolTipText.Append(" \t(");
                                                toolTipText.Append(String.Format(RecordingStatus.tr("Data rate: {0} kbps"), rs.datarate));
                                                toolTipText.Append(")");
                                            }
                                        }

                                        toolTipText.Append("\n");
                                        displayCount++;
                                    }
                                }
                            }
                        }
                    }
                }
                // When no line was shown, the summary distinguishes entries excluded by the mask
                // from having no qualifying recordings at all.
                if (displayCount == 0)
                {
                    toolTipText.Append("  ");
                    if (otherCount == 0)
                    {
                        toolTipText.Append(RecordingStatus.tr("Not recording"));
                    }
                    else
                    {
                        toolTipText.Append(RecordingStatus.tr("Other recording only"));
                    }
                    toolTipText.Append("\n");
                }

                m_toolTipText = toolTipText.ToString();
            }
            // REC needs both a running entry since the last reset and at least one tooltip line
            // from this call. Since displayCount only grows while the tooltip is enabled, with
            // more than 32 cameras this step never sets REC.
            if (m_recordingsRunning > 0 && displayCount > 0)
            {
                SetIcon(ImageId.REC);
            }
            if (m_displayMode == DisplayModeEn.LedBar)
            {
                // Every cell of every device grid is merged into one status. Cells that all agree
                // keep their state, any disagreement gives Multiple, and Unknown cells count as
                // Inactive. For example, two recording cells and one inactive cell give Multiple,
                // while all recording gives Recording. Rows run to this device's video input
                // count, yet the grids of all devices are read.
                if (m_cumulativeLED)
                {
                    LedStatusEn dev_status = LedStatusEn.Unknown;
                    for (int col = 0; col < m_ledCols; col++)
                    {
                        for (int Row = 0; Row < rt.device.Capabilities.VideoInputCount; Row++)
                        {
                            LedStatusEn cam_status = LedStatusEn.Unknown;
                            lock (m_ledBarStatus)
                            {
                                foreach (KeyValuePair<IDevice, byte[,]> item in m_ledBarStatus)
                                {
                                    if (item.Value.GetLength(0) > col && item.Value.GetLength(1) > Row)
                                    {
                                        LedStatusEn b = (LedStatusEn)item.Value[col, Row];
                                        if ((LedStatusEn)b == LedStatusEn.Unknown) b = LedStatusEn.Inactive;
                                        if (b != cam_status)
                                        {
                                            if ((LedStatusEn)cam_status == LedStatusEn.Unknown)
                                                cam_status = b;
                                            else
                                                cam_status = LedStatusEn.Multiple;
                                        }
                                        // Once a cell reaches Multiple, no further device can
                                        // change it, so the scan of the remaining devices stops.
                                        if (cam_status == LedStatusEn.Multiple)
                                            break;
                                    }
                                }
                            }
                            if ((LedStatusEn)dev_status == LedStatusEn.Unknown)
                                dev_status = cam_status;
                            else if (dev_status != cam_status)
                                dev_status = LedStatusEn.Multiple;
                        }
                    }
                    overallStatus = dev_status;
                }
                else
                {
                    // Each cell of the status array takes the merged state of that cell across all
                    // device grids, using the same agreement rule. Cells that no grid covers stay
                    // Unknown.
                    for (int col = 0; col < m_ledCols; col++)
                    {
                        for (int Row = 0; Row < m_ledRows; Row++)
                        {
                            LedStatusEn cam_status = LedStatusEn.Unknown;
                            lock (m_ledBarStatus)
                            {
                                foreach (KeyValuePair<IDevice, byte[,]> item in m_ledBarStatus)
                                {
                                    if (item.Value.GetLength(0) > col && item.Value.GetLength(1) > Row)
                                    {
                                        LedStatusEn b = (LedStatusEn)item.Value[col, Row];
                                        if (b == LedStatusEn.Unknown) b = LedStatusEn.Inactive;
                                        if (b != (LedStatusEn)cam_status)
                                        {
                                            if ((LedStatusEn)cam_status == LedStatusEn.Unknown)
                                                cam_status = b;
                                            else
                                                cam_status = LedStatusEn.Multiple;
                                        }
                                        if (cam_status == LedStatusEn.Multiple)
                                            break;
                                    }
                                }
                            }
                            status[Row, col] = (Int32)cam_status;
                        }
                    }
                }
            }
            // The parent receives the overall status, which is set only in cumulative LED bar mode
            // and stays Unknown otherwise, along with the per-cell array.
            m_parentControl.OnStatusReadGUI(overallStatus, status);
        }
        /// <summary>
        /// Forwards the reader's ReadDone event to the parent unchanged.
        /// </summary>
        private void OnReadDone(Object sender, EventArgs e)
        {
            m_parentControl.OnReadDoneParent();
        }

        /// <summary>
        /// Backing field for ImageId. It starts as IDLE, matching the icon name set in the
        /// constructor.
        /// </summary>
        private ImageId m_id = ImageId.IDLE;
        /// <summary>
        /// Returns early for the current id, so the parent is notified only on a change. The stored
        /// id always changes, but the icon name and extension change only in Icon display mode. Any
        /// id without a case falls back to the error image.
        /// </summary>
        private void SetIcon(ImageId id)
        {
            if (id == m_id)
                return;
            m_id = id;
            if (DisplayMode == DisplayModeEn.Icon)
            {
                switch (id)
                {
                    case ImageId.IDLE: m_currentIconName = "recstate_idle"; m_currentIconExt = ".gif"; break;
                    case ImageId.OFF: m_currentIconName = "recstate_off"; m_currentIconExt = ".gif"; break;
                    case ImageId.ON: m_currentIconName = "recstate_on"; m_currentIconExt = ".gif"; break;
                    case ImageId.REC: m_currentIconName = "recstate_rec"; m_currentIconExt = ".gif"; break;
                    default: m_currentIconName = "error"; m_currentIconExt = ".png"; break;
                }
            }

            m_parentControl.SetIcon();
        }

        /// <summary>
        /// Replaces the filter. An empty array makes every camera visible again, because
        /// OnStatusReadBase treats an empty filter as no filter.
        /// </summary>
        public void SetCameraFilter(int[] visibleCameraIds)
        {
            CameraFilter.Clear();
            CameraFilter.AddRange(visibleCameraIds);
        }
        /// <summary>
        /// Duplicate ids are accepted; the filter is only tested with Contains, so they change
        /// nothing.
        /// </summary>
        public void AddCameraToFilter(int cameraId)
        {
            CameraFilter.Add(cameraId);
        }
        public void ClearCameraFilter()
        {
            CameraFilter.Clear();
        }

        /// <summary>
        /// Empties the LED grids and the tooltip, resets the update and firmware flags, and tells
        /// the parent. A set device list is swapped for a new empty IoTarget, so a later
        /// CheckStatus iterates nothing and the next Initiate cannot match the old list and return
        /// early.
        /// </summary>
        public void Clear()
        {
            lock (LedBarStatus)
            {
                LedBarStatus.Clear();
            }
            ToolTipText = "";

            if (m_devices != null)
            {
                m_devices = new IoTarget();
            }
            Update = false;
            Fw40 = false;

            m_parentControl.ClearParent();
        }

        /// <summary>
        /// Resets only the tooltip and the parent's controls; the LED grids, device list and reader
        /// stay as they are.
        /// </summary>
        public void ClearControls()
        {
            ToolTipText = "";

            m_parentControl.ClearParentControls();
        }

        /// <summary>
        /// Counts cells equal to ledStatus across all device grids within the LedCols by LedRows
        /// range, taking the lock once per cell. A cell counts once for each device that holds that
        /// state there.
        /// </summary>
        public int GetLedStatusCount(LedStatusEn ledStatus)
        {
            int count = 0;
            for (int col = 0; col < LedCols; col++)
            {
                for (int Row = 0; Row < LedRows; Row++)
                {
                    lock (LedBarStatus)
                    {
                        foreach (KeyValuePair<IDevice, byte[,]> item in LedBarStatus)
                        {
                            if (item.Value.GetLength(0) > col && item.Value.GetLength(1) > Row && (LedStatusEn)item.Value[col, Row] == ledStatus)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Wraps the list in an IoTarget with a recording mask of 3. Every element must be an
        /// IDevice, or the cast throws while the list is built.
        /// </summary>
        public void Initiate(ArrayList devices, bool autoUpdate, bool firmware40, bool start = true)
        {
            Initiate(new IoTarget(new List<IDevice>(devices.Cast<IDevice>())), autoUpdate, firmware40, start, 3);
        }

        public void Initiate(IIoTarget targets, bool autoUpdate, bool firmware40)
        {
            Initiate(targets, autoUpdate, firmware40, true, 3);
        }

        /// <summary>
        /// Resets and rewires the logic for a new set of targets. It returns early, keeping the
        /// current grids and reader, when the same targets object arrives with the same flags; the
        /// tooltip flag and mask are updated even then.
        /// </summary>
        public void Initiate(IIoTarget targets, bool autoUpdate, bool firmware40, bool start, int recordingMask)
        {
            m_toolTipEnabled = (targets.Cameras.Count() <= 32);
            m_recordingMask = recordingMask;
            if (m_devices == targets
                && autoUpdate == Update
                && Fw40 == firmware40)
            {
                return;
            }

            // The grids are rebuilt on every call that gets this far, so earlier LED states are
            // dropped. Each new grid is 2 by the device's video input count and starts at zero.
            lock (LedBarStatus)
            {
                LedBarStatus.Clear();
                // init LED table
                foreach (IDevice device in targets.Devices)
                {
                    if (!LedBarStatus.ContainsKey(device))
                    {
                        LedBarStatus.Add(device, new Byte[2, device.Capabilities.VideoInputCount]);
                    }
                }
            }

            // Only the first device decides the LED layout. LedCols always ends as its recording
            // stream count; VP5009RTZ devices get one row with cumulative LEDs, and other devices
            // get one row per video input.
            if (DisplayMode == DisplayModeEn.LedBar && targets.Devices.Count() > 0)
            {
                IDevice device = targets.Devices.First();
                if (device.Type == DeviceType.VP5009RTZ)
                {
                    LedCols = 1;
                    LedRows = 1;
                    CumulativeLED = true;
                }
                else
                {
                    LedRows = device.Capabilities.VideoInputCount;
                    CumulativeLED = false;
                }
                LedCols = device.Capabilities.RecordingStreamCount;

                m_parentControl.InitLEDs(LedCols, LedRows);
            }
            SetIcon(ImageId.IDLE);
            // Before the old reader is replaced, a pending span switch triggers one more Read. Its
            // handlers are then detached, so its later events no longer reach these methods.
            if (RecStatus != null)
            {
                if(RecStatus.HasOutstandingSpanSwitch())
                {
                    RecStatus.Read();
                }
                RecStatus.ReadDone -= OnReadDone;
                RecStatus.StatusRead -= OnStatusRead;
                RecStatus.SpanSwitchDone -= OnSpanSwitchDone;
                RecStatus.SpanSwitch -= OnSpanSwitch;
            }
            m_parentControl.SetToolTipTitle(RecordingStatus.tr("Recording Status"));
            Fw40 = firmware40;
            Update = autoUpdate;
            m_devices = targets;
            m_recordingsRunning = 0;
            // Only the newer firmware path gets a new reader. Otherwise RecStatus keeps the old,
            // detached instance, and CheckStatus does not use it.
            if (Fw40)
            {
                RecStatus = new RecordingStatus(targets);
                RecStatus.ReadDone += OnReadDone;
                RecStatus.StatusRead += OnStatusRead;
                RecStatus.SpanSwitchDone += OnSpanSwitchDone;
                RecStatus.SpanSwitch += OnSpanSwitch;
            }
            if (start)
            {
                m_parentControl.Start();
            }
        }

        /// <summary>
        /// Polls the devices set by Initiate and does nothing before then. It refreshes the
        /// storage-medium map and the scheduler flag. On the newer firmware path it shows ON or OFF
        /// and starts an asynchronous read whose callbacks may raise the icon to REC. On the older
        /// path it shows OFF or checks partition states at once.
        /// </summary>
        public void CheckStatus()
        {
            if (m_devices == null)
                return;

            m_schedulerRunning = false;
            m_toolTipText = "";
            m_mediums.Clear();
            foreach (IDevice device in m_devices.Devices)
            {
                if (device.RecordingManager != null)
                {
                    device.RecordingManager.UpdateHdMgr();

                    RcpPlusValue value = device.GetDeviceValue(RcpPlusOpcodes.HDMANAGEMENT_VALUE_STORAGE);
                    if (value != null)
                    {
                        byte[] storageLocations = value.GetByteArray(0);
                        if (storageLocations != null && storageLocations != null)
                        {
                            int mediums = 0;
                            foreach (byte storageLocation in storageLocations)
                            {
                                // Each storage location sets one bit: locations 0 and 2 give 1 | 4
                                // = 5.
                                mediums |= (1 << storageLocation);
                            }
                            if (!m_mediums.ContainsKey(device))
                            {
                                m_mediums.Add(device, mediums);
                            }
                            else
                            {
                                m_mediums[device] = mediums;
                            }
                        }
                    }
                }

            }

            foreach (Camera camera in m_devices.Cameras)
            {
                if (camera.Device.RecordingManager != null)
                {
                    // && binds tighter than ||, so this reads as (primary bit set and recording 0
                    // running) or (mirror bit set and recording 1 running).
                    if ((m_recordingMask & (int)RecordingStatus.RecStatus.RecordingIndex.PRIMARY) != 0
                        && camera.Device.RecordingManager.RecordingRunning(0, camera.ID)
                        || (m_recordingMask & (int)RecordingStatus.RecStatus.RecordingIndex.MIRROR) != 0
                        && camera.Device.RecordingManager.RecordingRunning(1, camera.ID))
                    {
                        m_schedulerRunning = true;
                    }

                    // Once any camera has set m_schedulerRunning, it stays true for the rest of
                    // the loop, so on the older path every later camera's device also has its
                    // partitions reread. Partition numbers passed to the read start at 1.
                    if (!m_fw40 && m_schedulerRunning && camera.Device.RecordingSettingsDump != null)
                    {
                        // Update all partitions
                        for (int i = 0; i < camera.Device.RecordingSettingsDump.PartitionCount; i++)
                        {
                            camera.Device.ReadDeviceValue(RcpPlusOpcodes.STORAGE_VALUE_OVERWRITE, (UInt16)(i + 1), ValueOptions.ReadValueOptions());
                        }
                    }
                }
            }

            if (m_fw40)
            {
                if (!m_schedulerRunning)
                {
                    SetIcon(ImageId.OFF);
                }
                else
                {
                    SetIcon(ImageId.ON);
                }
                // The counter is reset just before the read, so it sums only the callbacks this
                // read produces.
                m_recordingsRunning = 0;
                m_recStatus.Read();
            }
            else
            {
                // Old FW
                if (!m_schedulerRunning)
                {
                    SetIcon(ImageId.OFF);
                    return;
                }
                CheckRunningStatus();
            }
        }

        /// <summary>
        /// Sets REC when any device reports the value 1 for any of its partitions, numbered from 1,
        /// and IDLE otherwise. The break only leaves the partition loop, but further REC calls
        /// return early in SetIcon.
        /// </summary>
        private void CheckRunningStatus()
        {
            bool recording = false;

            foreach (IDevice device in m_devices.Devices)
            {
                RcpPlusValue value = device.GetDeviceValue(RcpPlusOpcodes.STORAGE_VALUE_STATE);
                if ((value != null) && (device.RecordingSettingsDump != null))
                {
                    for (int i = 0; i < device.RecordingSettingsDump.PartitionCount; i++)
                    {
                        // Read all partitions
                        if (value.GetInt(((ushort)(i + 1))) == 1)
                        {
                            SetIcon(ImageId.REC);
                            recording = true;
                            break;
                        }
                    }
                }
            }
            if (!recording)
            {
                SetIcon(ImageId.IDLE);
            }
        }

        /// <summary>
        /// Works only on the newer firmware path and returns false otherwise. It empties the
        /// notifier so that OnSpanSwitch fills it with this restart's results, then asks the reader
        /// to switch spans after its next read. The recording byte is passed through unchanged.
        /// </summary>
        public bool RestartRecording(byte recording)
        {
            if (m_fw40)
            {
                m_toolTipNotifier = "";
                m_recStatus.ForceSpanSwitchAfterRead(recording);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes 0xff as the recording selector to RestartRecording, so the result and the
        /// firmware check are the same as there.
        /// </summary>
        public bool RestartRunningRecordings()
        {
            return RestartRecording(0xff);
        }

        /// <summary>
        /// Forwards the reader's SpanSwitchDone event to the parent unchanged.
        /// </summary>
        private void OnSpanSwitchDone(Object sender, EventArgs e)
        {
            m_parentControl.OnSpanSwitchDoneParent();
        }

        /// <summary>
        /// Appends one tab-separated line per device with its ID and whether its recordings
        /// restarted. It is skipped while the tooltip is disabled, so with more than 32 cameras the
        /// notifier stays empty.
        /// </summary>
        private void OnSpanSwitch(IDevice d, bool success)
        {
            if (!m_toolTipEnabled)
            {
                return;
            }

            // Do not overwrite existing text!
            m_toolTipNotifier += "\n"
                + RecordingStatus.tr("Device:") + " " + d.URL.ID + " \t"
                + (success ? RecordingStatus.tr("Recordings restarted, settings updated") : RecordingStatus.tr("Not all recordings could be restarted"));
        }
    }
}
