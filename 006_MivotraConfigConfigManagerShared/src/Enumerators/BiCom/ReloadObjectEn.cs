/*
 * Reload targets: Me equals 0 and Page equals 1, by declaration order.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum ReloadObjectEn
{
    Me,
    Page
}
