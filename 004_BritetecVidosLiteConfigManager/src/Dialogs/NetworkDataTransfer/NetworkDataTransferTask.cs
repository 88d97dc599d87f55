/*
 * Base transfer task that keeps its state and reports status, progress and completion through
 * events that carry its URL ID, the key the dialog uses to find the task's row. Start only sets
 * Started, logs the start and posts the start message; the members are virtual so derived tasks
 * can add the transfer itself and report through the protected Send methods. The dialog decides
 * whether a batch is finished by reading State, so State has to be final before operationFinished
 * is raised.
 */
using System;
using System.IO;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;


public class NetworkDataTransferTask : INetworkDataTransferTask
{
    #region Delegates/Events
    public delegate void TransferProgressChangedDelegate(string urlID, int progress, long bytesReceived, string msg = null);
    public event TransferProgressChangedDelegate transferProgressChanged;

    public delegate void OperationFinishedDelegate(string urlID, NetworkDataTransferDialog.StateEn state, object Tag, string error, MemoryStream stream);
    public event OperationFinishedDelegate operationFinished;

    public delegate void StatusChangedDelegate(string urlID, string msg, string tooltipText = null);
    public event StatusChangedDelegate statusChanged;

    public event Action<NetworkDataTransferDialog.StateEn> onStateChanged;
    #endregion

    #region Con-/Destructors
    public NetworkDataTransferTask(NetworkDataTransferOptions transferOptions, Url url, string name)
    {
        m_transferOptions = transferOptions;
        m_url = url;
        m_name = name;
    }

    public virtual void Dispose() { }
    #endregion

    #region Properties
    /// <summary>
    /// onStateChanged fires only when the value actually changes; setting the same state twice
    /// raises nothing.
    /// </summary>
    public NetworkDataTransferDialog.StateEn State
    {
        get
        {
            return m_state;
        }
        set
        {
            if (value != m_state)
            {
                m_state = value;
                onStateChanged?.Invoke(value);
            }
        }
    }
    public Url URL { get => m_url; }
    public string Name { get => m_name; set => m_name = value; }
    public NetworkDataTransferOptions TransferOptions => m_transferOptions;
    public object Tag { get; set; }
    public bool ProvideByteContentOnFinishedEvent;
    #endregion

    #region Methods
    /// <summary>
    /// Sets State to Started before reporting, so the task leaves None and the dialog's queue no
    /// longer picks it. The status shown is MsgOnStart if set, otherwise a text chosen by Mode.
    /// </summary>
    public virtual void Start()
    {
        State = NetworkDataTransferDialog.StateEn.Started;

        CmLog.Log(LoggingCategory.NetworkDataTransferTask, "Start transfer task: " + m_name + " (" + m_url.URL + ")");
        if (!string.IsNullOrEmpty(m_transferOptions.MsgOnStart))
        {
            SendStatusChanged(m_transferOptions.MsgOnStart);
        }
        else
        {
            SendStatusChanged((m_transferOptions.Mode == NetworkDataTransferOptions.ModeEn.Download) ? tr("Downloading...") : tr("Uploading..."));
        }
    }
    /// <summary>
    /// Only marks the task Canceled and raises no event, so the dialog sees the change through
    /// State.
    /// </summary>
    public virtual void Cancel()
    {
        State = NetworkDataTransferDialog.StateEn.Canceled;
    }

    public virtual void Update() { }

    /// <summary>
    /// Passes no message, so handlers receive msg as null.
    /// </summary>
    protected virtual void SenTransferProgressChanged(int progress, long bytesReceived)
    {
        if (transferProgressChanged != null)
            transferProgressChanged(m_url.ID, progress, bytesReceived);
    }

    /// <summary>
    /// Tag and the optional stream travel with the event. When it arrives, the dialog rechecks the
    /// states of all tasks.
    /// </summary>
    protected virtual void SendOperationFinished(NetworkDataTransferDialog.StateEn state, string error, MemoryStream stream)
    {
        State = state;
        CmLog.Log(LoggingCategory.NetworkDataTransferTask, "Transfer task finished: " + m_name + " (" + m_url.URL + ")");
        if (operationFinished != null)
            operationFinished(m_url.ID, state, Tag, error, stream);
    }

    protected virtual void SendStatusChanged(string msg, string tooltipMsg = null)
    {
        if (statusChanged != null)
            statusChanged(m_url.ID, msg, tooltipMsg);
    }
    #endregion

    #region Fields
    protected NetworkDataTransferOptions m_transferOptions;
    protected Url m_url;
    protected string m_name = "";
    private NetworkDataTransferDialog.StateEn m_state;

    string tr(string text)
    {
        return Translator.Translate("NetworkDataTransferTask", text);
    }
    #endregion
}
