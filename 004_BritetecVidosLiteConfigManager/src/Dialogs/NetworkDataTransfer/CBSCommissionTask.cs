/*
 * Stand-in: the task that
 * commissions a device to the Remote Portal cloud service (TaskTypeEn.CBSCommission, with the
 * portal data in Tag). The portal is another party's server that this build does not reach, so the
 * task ends at once in Error with that reason, and the dialog shows it on the device's row.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer
{
    public class CBSCommissionTask : NetworkDataTransferTask
    {
        public CBSCommissionTask(NetworkDataTransferOptions transferOptions, IDevice device, string name, object tag)
            : base(transferOptions, device.URL, name)
        {
            Tag = tag;
        }

        public override void Start()
        {
            base.Start();
            const string error = "The Remote Portal is not reachable from this build.";
            State = NetworkDataTransferDialog.StateEn.Error;
            SendStatusChanged(error);
            SendOperationFinished(NetworkDataTransferDialog.StateEn.Error, error, null);
        }
    }
}
