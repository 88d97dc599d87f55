/*
 * Callback signatures for the moment before areas are added and for the array of added areas.
 */
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    internal delegate void BeforeAreasAdded();
    internal delegate void AreasAdded(Area[] areas);
}
