using System;

namespace Ixdalin.Trs.WebApp.Host.Extensions;

/// <summary>
/// Provides extension methods for byte arrays, including conversion to hexadecimal string representations.
/// </summary>
/// <remarks>The ByteArrayExtensions class enables developers to easily convert byte arrays to their hexadecimal
/// string equivalents using a fluent syntax. These methods are useful in scenarios such as cryptography, networking, or
/// debugging where human-readable representations of binary data are required.</remarks>
public static class ByteArrayExtensions
{
    /// <summary>
    /// Converts the specified byte array to its hexadecimal string representation.
    /// </summary>
    /// <param name="bytes">The byte array to convert to a hexadecimal string. Can be null or empty.</param>
    /// <returns>A string containing the hexadecimal representation of the byte array, with each byte represented as two
    /// uppercase hexadecimal characters. Returns an empty string if the input is null or contains no bytes.</returns>
    public static string ToHexString(this byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return string.Empty;
        }

        return BitConverter.ToString(bytes).Replace("-", string.Empty).ToUpperInvariant();
    }
}
