/*
 * Parameterless internal callback signature for grid changes.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    internal delegate void GridChangedByLogic();
}
