/*
 * Key property flags; NCryptMachineKeyFlag is bit 0x1, and None clears all.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateKeyPropertyType
{
    None = 0,
    NCryptMachineKeyFlag = 0x1
}
