/*
 * The parts of the video library
 * whose install folder Settings.GetPhotonFlowPath looks up: the core library and the device
 * (BVIP) plug-ins.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
    public enum PhotonFlowComponent
    {
        Core,
        BVIP
    }
}
