/*
 * Status of one setup step; working is 0, the default.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public enum WorkingStepStatus
    {
        working,
        finished,
        pending,
        error
    }
}
