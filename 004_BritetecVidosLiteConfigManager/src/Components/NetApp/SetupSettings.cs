/*
 * Arguments of a storage array's setup and soft reset (IESeriesDevice.doSetup, doSoftReset,
 * IESeriesIscsiStorageSystem.SimulateSetup). No caller fills or reads a member of them.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SetupSettings
    {
    }

    public class SetupCallbacks
    {
    }

    public class SoftResetCallback
    {
    }
}
