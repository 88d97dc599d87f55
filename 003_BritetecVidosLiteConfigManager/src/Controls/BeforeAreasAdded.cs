/*
 * Delegate, internal by default, with no parameters and no return value.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    delegate void BeforeAreasAdded();
}
