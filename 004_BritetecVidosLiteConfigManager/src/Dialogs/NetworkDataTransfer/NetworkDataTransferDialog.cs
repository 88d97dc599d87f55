/*
 * Builds one transfer task and one list row per device when the form loads, then runs the
 * transfers and shows their status, progress and outcome. Tasks and rows are kept in two
 * dictionaries keyed by the device URL ID, which every task event carries back. The Start button
 * launches tasks up to MaxTasksCount, and each finish event frees a slot and starts the next task
 * still in None. Task events may arrive off the UI thread and are posted to it with BeginInvoke.
 * On closing, the dialog result is OK only if every task is Done; otherwise it is Abort and all
 * tasks are cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Net;
using System.IO;
using DevComponents.AdvTree;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;

public partial class NetworkDataTransferDialog : Form
{
    #region AuxClasses
    /// <summary>
    /// Per-device settings passed in through SetDevices. TaskType picks the task class that Init
    /// builds, Tag is handed only to the CBSCommission task, and a non-empty UrlPath replaces the
    /// path in that task's options. The parameterless form means an http task with no tag and no
    /// override, because http is TaskTypeEn's default value.
    /// </summary>
    public class TaskOptions
    {
        #region Con-/Destructors
        public TaskOptions() { }
        public TaskOptions(TaskTypeEn taskType, object tag = null)
        {
            TaskType = taskType;
            Tag = tag;
        }
        public TaskOptions(string urlPath)
        {
            UrlPath = urlPath;
        }
        #endregion

        #region Properties
        public object Tag { get; set; }
        public string UrlPath { get; set; } = "";
        #endregion

        #region Fields 
        public TaskTypeEn TaskType;

        #endregion
    }

    /// <summary>
    /// One list row per task. Init adds the status text as cell 1 and the hosted ProgressBar as
    /// cell 2, and those are the indexes the members below read and write.
    /// </summary>
    private class ListViewNode : DBTreeListViewNode
    {
        #region Con-/Destructors

        public ListViewNode(string name) : base(name)
        {

        }
        #endregion

        public int ProgressBarValue
        {
            get => ProgressBar.Value;
            set
            {
                // Values outside the bar's Minimum..Maximum range (0..100 as set in Init) are
                // ignored, so ProgressBar.Value never receives an out-of-range value.
                if (value < ProgressBar.Minimum || value > ProgressBar.Maximum)
                {
                    return;
                }
                ProgressBar.Value = value;
            }
        }

        public ProgressBar ProgressBar => (ProgressBar)GetCellInfo(2).Cell.HostedControl;

        public void SetStatus(string msg)
        {
            GetCellInfo(1).Text = msg;
        }
        public void SetTooltip(string msg)
        {
            GetCellInfo(1).ToolTip = msg;
        }
        public string GetStatus()
        {
            return GetCellInfo(1).Text;
        }

        public void SetProgress(int progress, long bytesReceived, string msg)
        {
            string progressMsg = "";
            if (!string.IsNullOrEmpty(msg))
            {
                progressMsg = msg;
            }
            if (bytesReceived > 0)
            {
                if (progressMsg.Length > 0)
                {
                    progressMsg += "  ";
                }
                progressMsg += $"Transmitted {bytesReceived / 1024} KB";
            }
            if (progressMsg.Length > 0)
            {
                SetStatus(progressMsg);
            }
            // A negative progress leaves the bar unchanged. A value such as 150 gets past this
            // check but is then dropped by ProgressBarValue.
            if (progress >= 0)
            {
                ProgressBarValue = progress;
            }
        }
    }
    #endregion

    #region Enumerations
    public enum TaskTypeEn { http, NetApp, CBSCommission }
    /// <summary>
    /// Used by both the dialog and the tasks. The dialog treats Done, Error and Canceled as final,
    /// and None marks a task that is still waiting for a free slot.
    /// </summary>
    public enum StateEn { None, Started, Transfering, Done, Error, Canceled, Abort, NotAuthenticated }
    #endregion

    #region Properties, Indexers
    public string InitialStatusMsg { get; set; } = "";
    /// <summary>
    /// Upper limit on how many tasks run at the same time. Any value of 0 or below, including the
    /// default -1, starts every task at once.
    /// </summary>
    public int MaxTasksCount { get; set; } = -1;
    /// <summary>
    /// Shared template that Init copies for each device, so callers must set these options before
    /// the dialog loads.
    /// </summary>
    public NetworkDataTransferOptions TransferOptions => m_transferOptions;
    #endregion

    #region Con-/Destructors
    public NetworkDataTransferDialog()
    {
        InitializeComponent();

        #region BackColor
        BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;
        #endregion
        // The list view is built in code and docked into the panel that the designer created.
        m_listView = new DBTreeListView(true, true);
        ((System.ComponentModel.ISupportInitialize)m_listView).BeginInit();
        m_listView.Dock = System.Windows.Forms.DockStyle.Fill;
        m_listView.Name = "m_listView";
        m_listView.TabIndex = 0;
        m_listView.DragDropEnabled = false;
        m_listView.HotTracking = false;
        m_listView.SelectionPerCell = false;
        m_listView.SelectedNodes.Clear();
        // Cancelling every selection keeps the rows unselectable, so the list is a read-only
        // status display.
        m_listView.BeforeNodeSelect += (s, args) => args.Cancel = true;
        m_listView.ToolTipEnabled = true;
        m_panelListView.Controls.Add(m_listView);
        m_listView.AddColumnHead(tr("Device"), 40, false, true);
        m_listView.AddColumnHead(tr("Status"), 40, false, false);
        m_listView.AddColumnHead(tr("Progress"), 19, false, false);
        ((System.ComponentModel.ISupportInitialize)m_listView).EndInit();
    }
    #endregion

    #region Auxiliary Methods
    private void Init()
    {
        foreach (var deviceROItem in m_devices)
        {
            INetworkDataTransferTask networkTask = null;
            string name = deviceROItem.Key.Name + " (" + deviceROItem.Key.URL.ID + ")";

            // Each device gets its own options object, so the UrlPath override below changes only
            // this device. UpdateMimeInfo receives this copy's MimeInfo together with the device.
            NetworkDataTransferOptions transferOptions = new NetworkDataTransferOptions(m_transferOptions);
            //Mime-Info Update
            transferOptions.UpdateMimeInfo?.Invoke(transferOptions.MimeInfo, deviceROItem.Key);

            switch (deviceROItem.Value.TaskType)
            {
                case TaskTypeEn.http:
                    // UseNetClient is taken from the template because the copy constructor does
                    // not carry it over.
                    networkTask = new HttpNetworkDataTransferTask(transferOptions, deviceROItem.Key, name, m_transferOptions.UseNetClient);
                    break;

                case TaskTypeEn.NetApp:
                    networkTask = new NetAppNetworkDataTransferTask(transferOptions, deviceROItem.Key, name);
                    break;

                case TaskTypeEn.CBSCommission:
                    networkTask = new CBSCommissionTask(transferOptions, deviceROItem.Key, name, deviceROItem.Value.Tag);
                    break;
            }
            // A TaskType outside the three cases leaves networkTask null, and that device gets no
            // row.
            if (networkTask != null)
            {
                if (!string.IsNullOrEmpty(deviceROItem.Value.UrlPath))
                {
                    networkTask.TransferOptions.UrlPath = deviceROItem.Value.UrlPath;
                }
                networkTask.transferProgressChanged += TaskTransferProgressChanged;
                networkTask.operationFinished += TaskOperationFinished;
                networkTask.statusChanged += TaskStatusChanged;
                // The URL ID is the key the task events report back. If two devices share an ID,
                // the first task and first row stay registered, while the later row is still added
                // to the list.
                if (!m_networkDataTransferTasks.ContainsKey(networkTask.URL.ID))
                {
                    m_networkDataTransferTasks.Add(networkTask.URL.ID, networkTask);
                }
                ListViewNode node = new ListViewNode(networkTask.Name);
                m_listView.AddNode(null, node, true, -1);
                if (!string.IsNullOrEmpty(InitialStatusMsg))
                {
                    node.AddCell(InitialStatusMsg);
                }
                else
                {
                    node.AddCell(tr("Click 'Start' to transfer file."));
                }

                ProgressBar progressBar = new ProgressBar();
                progressBar.Minimum = 0;
                progressBar.Maximum = 100;
                progressBar.Step = 1;
                progressBar.Value = 0;
                progressBar.Height = 20;
                node.AddCell(progressBar);


                if (!m_listViewNodeByUrlID.ContainsKey(networkTask.URL.ID))
                {
                    m_listViewNodeByUrlID.Add(networkTask.URL.ID, node);
                }
            }
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Each device gets default TaskOptions (an http task with no override). Adding a device equal
    /// to one already present makes Dictionary.Add throw.
    /// </summary>
    public void SetDevices(IEnumerable<IDevice> devices)
    {
        foreach (IDevice item in devices)
        {
            m_devices.Add(item, new TaskOptions());
        }
    }

    public void SetDevices(ArrayList devices)
    {
        foreach (IDevice item in devices)
        {
            m_devices.Add(item, new TaskOptions());
        }
    }

    /// <summary>
    /// Replaces the whole map, so devices set earlier are dropped. The caller's dictionary is used
    /// directly, not copied.
    /// </summary>
    public void SetDevices(Dictionary<IDevice, TaskOptions> devices)
    {
        m_devices = devices;
    }

    /// <summary>
    /// Starts tasks in dictionary order and counts each one before starting it. With MaxTasksCount
    /// 2 and five tasks, two start and the loop returns; the other three stay in None for
    /// TaskOperationFinished to start one at a time.
    /// </summary>
    private void Start()
    {
        m_state = StateEn.Started;

        foreach (INetworkDataTransferTask networkTask in m_networkDataTransferTasks.Values)
        {
            m_runningTasksCount++;
            networkTask.Start();
            if (MaxTasksCount > 0 && m_runningTasksCount >= MaxTasksCount)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Finds the task by URL ID and calls its Update; unknown IDs are ignored.
    /// </summary>
    public void CheckTaskState(string url)
    {
        INetworkDataTransferTask networkDataTransferTask;
        if (!m_networkDataTransferTasks.TryGetValue(url, out networkDataTransferTask))
        {
            return;
        }
        networkDataTransferTask.Update();
    }
    #endregion

    #region Events
    /// <summary>
    /// Posting with BeginInvoke moves the row update onto the UI thread without blocking the
    /// reporting task.
    /// </summary>
    private void TaskTransferProgressChanged(string urlID, int progress, long bytesReceived, string msg)
    {
        Action action = () =>
        {
            ListViewNode node = null;
            if (!m_listViewNodeByUrlID.TryGetValue(urlID, out node))
            {
                return;
            }
            node.SetProgress(progress, bytesReceived, msg);
        };
        if (InvokeRequired)
        {
            BeginInvoke(action);
        }
        else
        {
            action();
        }
    }

    private object m_taskOperationFinishedLock = new object();
    /// <summary>
    /// On each finish, rechecks the state of every task to decide whether the whole batch has
    /// ended, then refills the freed slot when a limit is set. The lock serializes this counting
    /// and scheduling.
    /// </summary>
    private void TaskOperationFinished(string urlID, StateEn state, object Tag, string errorMessage, MemoryStream stream)
    {
        Action action = () =>
        {
            lock (m_taskOperationFinishedLock)
            {
                bool hadError = false;
                bool allFinished = true;
                foreach (var task in m_networkDataTransferTasks.Values)
                {
                    // A task counts as finished once it is Done, Error or Canceled. Any other
                    // state, including None for a queued task, keeps the batch open.
                    if (task.State != StateEn.Done && task.State != StateEn.Error && task.State != StateEn.Canceled)
                    {
                        allFinished = false;
                    }
                    // Error and Canceled both count as failure, so the overall result is Done only
                    // if every task is Done.
                    if (task.State != StateEn.Done)
                    {
                        hadError = true;
                    }
                }
                // The guard keeps the running count from going below zero.
                if (m_runningTasksCount > 0)
                {
                    m_runningTasksCount--;
                }
                if (allFinished)
                {
                    m_state = hadError ? StateEn.Error : StateEn.Done;
                    // Only the row of the task whose event completed the batch is switched to the
                    // error style.
                    if (m_state == StateEn.Error)
                    {
                        if (m_listViewNodeByUrlID.TryGetValue(urlID, out var node))
                        {
                            SetProgressBarColor(node.ProgressBar.Handle, PBST_ERROR);
                        }
                    }
                    // Restores the label that the Start click changed to Cancel.
                    m_buttonClose.Text = tr("Close");
                }
                // Each finish event starts at most one waiting task, the first one found in None,
                // which keeps the number of running tasks at the limit.
                if (MaxTasksCount > 0)
                {
                    foreach (var task in m_networkDataTransferTasks.Values)
                    {
                        if (task.State == StateEn.None)
                        {
                            m_runningTasksCount++;
                            task.Start();
                            return;
                        }
                    }
                }
            }
        };

        if (InvokeRequired)
        {
            BeginInvoke(action);
        }
        else
        {
            action();
        }
    }
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr w, IntPtr l);
    /// <summary>
    /// Sends the native progress bar message PBM_SETSTATE. PBST_ERROR puts the bar into its error
    /// state, which visual styles draw in red.
    /// </summary>
    void SetProgressBarColor(IntPtr handle, int state)
    {
        SendMessage(handle, PBM_SETSTATE, (IntPtr)state, IntPtr.Zero);
    }

    const uint PBM_SETSTATE = WM_USER + 16;
    const int WM_USER = 0x400;
    const int PBST_ERROR = 0x0002;
    /// <summary>
    /// Looks up the row and compares the message before marshalling, so a repeated identical status
    /// does no UI work. A null or empty tooltip keeps the previous tooltip.
    /// </summary>
    private void TaskStatusChanged(string urlID, string msg, string tooltipText = null)
    {
        ListViewNode node = null;
        if (!m_listViewNodeByUrlID.TryGetValue(urlID, out node))
        {
            return;
        }
        if (msg == node.GetStatus())
        {
            return;
        }

        Action action = () =>
        {
            node.SetStatus(msg);
            if (!string.IsNullOrEmpty(tooltipText))
            {
                node.SetTooltip(tooltipText);
            }
        };
        if (InvokeRequired)
        {
            BeginInvoke(action);
        }
        else
        {
            action();
        }
    }
    #endregion

    #region Event-Handler   
    /// <summary>
    /// The Start button stays disabled after one click, so a batch runs only once. While it runs,
    /// the close button acts as Cancel.
    /// </summary>
    private void m_buttonStart_Click(object sender, EventArgs e)
    {
        m_buttonStart.Enabled = false;
        m_buttonClose.Text = tr("Cancel");
        Start();
    }

    private void m_buttonClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Tasks and rows are created here, so SetDevices and the option properties must be set before
    /// the dialog is shown.
    /// </summary>
    private void NetworkDataTransferDialog_Load(object sender, EventArgs e)
    {
        Init();
    }

    /// <summary>
    /// Anything short of a fully successful run cancels every task and returns Abort, whether the
    /// tasks are still running, have failed or were never started. The handlers are then removed,
    /// so late events from tasks no longer reach this form.
    /// </summary>
    private void NetworkDataTransferDialog_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (m_state == StateEn.Done)
        {
            DialogResult = DialogResult.OK;
        }
        else
        {
            DialogResult = DialogResult.Abort;
            foreach (var item in m_networkDataTransferTasks.Values)
            {
                item.Cancel();
            }
        }
        foreach (var item in m_networkDataTransferTasks.Values)
        {
            item.transferProgressChanged -= TaskTransferProgressChanged;
            item.operationFinished -= TaskOperationFinished;
            item.statusChanged -= TaskStatusChanged;
        }
    }
    #endregion

    #region Fields
    Dictionary<IDevice, TaskOptions> m_devices = new Dictionary<IDevice, TaskOptions>();
    /// <summary>
    /// Template options with a 180 s timeout instead of the class's 10 s default.
    /// </summary>
    private NetworkDataTransferOptions m_transferOptions = new NetworkDataTransferOptions(TimeSpan.FromSeconds(180));
    private Dictionary<string, INetworkDataTransferTask> m_networkDataTransferTasks = new Dictionary<string, INetworkDataTransferTask>();
    private Dictionary<string, ListViewNode> m_listViewNodeByUrlID = new Dictionary<string, ListViewNode>();
    private StateEn m_state;
    /// <summary>
    /// Number of tasks started and not yet reported finished; it is used only to enforce
    /// MaxTasksCount.
    /// </summary>
    private int m_runningTasksCount;
    private DBTreeListView m_listView;
    /// <summary>
    /// Looks up UI text under this dialog's translation context.
    /// </summary>
    string tr(string text)
    {
        return Translator.Translate("NetworkDataTransferDialog", text);
    }
    #endregion
}
