/*
 * Smart card provider kinds; CardModule sets the top bit (0x80000001), unlike 1 to 3.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum SdCardProvider : uint
{
    CardModule = 0x80000001,
    Primary = 1,
    Csp = 2,
    Ksp = 3
}
