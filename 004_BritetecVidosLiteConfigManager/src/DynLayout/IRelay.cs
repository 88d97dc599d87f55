/*
 * A relay (switched output) control
 * whose on/off state StateChangedEvent reports. No member of it is called.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface IRelay
    {
    }
}
