/*
 * Firmware kinds, numbered implicitly 0 to 4 in declaration order.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum DeviceFirmwareType
{
    VIPX,
    Ambarella,
    BiCom,
    RCPP,
    RCP_PLUS
}
