/*
 * Stand-in: the transfer task of
 * an E-Series storage array (TaskTypeEn.NetApp). The array's management API is outside code this
 * build does not have (see Components/NetApp/ESeriesDevice), so the task ends at once in Error
 * with that reason, and the dialog shows it on the device's row.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class NetAppNetworkDataTransferTask : NetworkDataTransferTask
    {
        public NetAppNetworkDataTransferTask(NetworkDataTransferOptions transferOptions, IDevice device, string name)
            : base(transferOptions, device.URL, name)
        {
        }

        public override void Start()
        {
            base.Start();
            const string error = "The storage array management interface is not available in this build.";
            State = NetworkDataTransferDialog.StateEn.Error;
            SendStatusChanged(error);
            SendOperationFinished(NetworkDataTransferDialog.StateEn.Error, error, null);
        }
    }
}
