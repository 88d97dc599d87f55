/*
 * Management and iSCSI ports of one controller, identified by its slot number.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IPortResult
    {
        int ControllerSlot { get; set; }
        List<IManagementInterface> MgmtPort { get; set; }
        List<IISCSIInterface>  IscsiPort { get; set; }
    }
}
