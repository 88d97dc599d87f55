/*
 * Cryptographic provider type numbers from 1 to 22; 7 to 11 and 19 have no member, so those values
 * print as plain numbers.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CryptProviderType : uint
{
    RsaFull = 1,
    RsaSig = 2,
    Dss = 3,
    Fortezza = 4,
    MsExchange = 5,
    Ssl = 6,
    RsaSchannel = 12,
    DssDh = 13,
    EcEcdsaSig = 14,
    EcEcnraSig = 15,
    EcEcdsaFull = 16,
    EcEcnraFull = 17,
    DhSchannel = 18,
    SpyrusLynks = 20,
    Rng = 21,
    IntelSec = 22,
};
