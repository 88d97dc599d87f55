/*
 * What
 * the storage accounts page shares about its targets, the devices whose account is edited.
 */
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageAccounts
{
    public class SASharedValues
    {
        public IEnumerable<IDevice> Devices { get; set; } = Enumerable.Empty<IDevice>();
    }
}
