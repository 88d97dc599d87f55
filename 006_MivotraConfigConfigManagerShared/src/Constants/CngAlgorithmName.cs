/*
 * Classifies algorithm names by case-insensitive substring tests, so one name can pass several
 * checks at once: "ECDSA_P256" is both EC and ECDSA.
 */
using System;

namespace Mivotra.Config.ConfigManager.Shared.Constants;

// Classifies CNG algorithm names ("RSA", "ECDSA_P256", "ECDH_P384", "SHA256", ...) and the
// public key algorithm names of certificates ("RSA", "ECC").
public static class CngAlgorithmName
{
    public static bool IsRSA(string name)
    {
        return Contains(name, "RSA");
    }

    public static bool IsDSA(string name)
    {
        // "ECDSA" contains "DSA", so plain DSA must exclude it; IsDSA("ECDSA_P384") is false.
        return Contains(name, "DSA") && !IsECDSA(name);
    }

    public static bool IsEC(string name)
    {
        return IsECDSA(name) || IsECDH(name) || Contains(name, "ECC");
    }

    public static bool IsECDH(string name)
    {
        return Contains(name, "ECDH");
    }

    public static bool IsECDSA(string name)
    {
        return Contains(name, "ECDSA");
    }

    public static bool IsMD5(string name)
    {
        return Contains(name, "MD5");
    }

    public static bool IsSHA(string name)
    {
        return Contains(name, "SHA");
    }

    private static bool Contains(string name, string part)
    {
        // A null name makes every classifier return false rather than throw.
        return name != null && name.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
