/*
 * Holds the capacity in MB and the LUN count that a simulated setup would produce.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface ISimulatedStorage
    {
        uint ResultingCapacityMB { get; set; }
        uint ResultingNrLuns { get; set; }
    }
}
