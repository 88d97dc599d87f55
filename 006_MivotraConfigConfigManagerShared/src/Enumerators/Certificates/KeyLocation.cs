/*
 * Key storage locations; Unknown is -1, Off is 0, and 2 has no member.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum KeyLocation
{
    Unknown = -1,
    Off = 0,
    SmartCard = 1,
    File = 3,
    SoftKeyStore = 4,
    Cache = 5,
    TPM = 6,
    LocalMachineSoftKeyStore = 7
};
