/*
 * Names the states of a working step; working is zero and so the default.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum WorkingStepStatus
    {
        working = 0,
        finished = 1,
        pending = 2,
        error = 3        
    }
}
