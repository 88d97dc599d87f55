/*
 * Setup steps, numbered 0 to 3 in declaration order.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum WorkingStep
    {
        retrieveSystemInfo,
        assignHotspares,
        createNewVolGroups,
        createNewVols
    }
}
