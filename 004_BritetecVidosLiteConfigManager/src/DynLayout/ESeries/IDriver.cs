/*
 * What an iSCSI storage device
 * holds of its storage array driver (Driver): the protocol manager hands the requests of the
 * "eseries:" ids to Execute; the array's ports and its device interface are read from it.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.ESeries
{
    public interface IDriver
    {
        void Execute(ValueOptions vo);
        IReadOnlyCollection<IPortResult> Ports { get; }
        IESeriesDevice ESeriesDevice { get; }
    }
}
