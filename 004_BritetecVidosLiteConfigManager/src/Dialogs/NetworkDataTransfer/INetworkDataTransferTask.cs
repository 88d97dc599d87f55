/*
 * One device's transfer as NetworkDataTransferDialog drives it: started, updated and cancelled by
 * the dialog, reporting through the events of NetworkDataTransferTask keyed by its URL ID.
 */
using System;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public interface INetworkDataTransferTask : IDisposable
    {
        event NetworkDataTransferTask.TransferProgressChangedDelegate transferProgressChanged;
        event NetworkDataTransferTask.OperationFinishedDelegate operationFinished;
        event NetworkDataTransferTask.StatusChangedDelegate statusChanged;

        NetworkDataTransferDialog.StateEn State { get; set; }
        Url URL { get; }
        string Name { get; set; }
        NetworkDataTransferOptions TransferOptions { get; }
        object Tag { get; set; }

        void Start();
        void Cancel();
        void Update();
    }
}
