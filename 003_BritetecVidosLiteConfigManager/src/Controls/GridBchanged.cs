/*
 * Internal delegate with no parameters and no return value.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    internal delegate void GridChangedByLogic();
}
