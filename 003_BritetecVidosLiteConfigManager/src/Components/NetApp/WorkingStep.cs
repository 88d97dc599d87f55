/*
 * Names four setup steps, numbered 0 to 3 in declaration order.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum WorkingStep
    {
        retrieveSystemInfo = 0,
        assignHotspares = 1,
        createNewVolGroups = 2,
        createNewVols = 3
    }
}
