/*
 * Generates one random 32-character alphanumeric access key per instance, at construction. The
 * instance returns that same key for its whole lifetime.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ixdalin.Trs.WebApp.Host.Authentication;

#pragma warning disable SA1600

internal sealed class ApiKeyProvider : IApiKeyProvider
{
    private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    private const int KeyLength = 32;

    public string ApiKey { get; } = GenerateApiKey();

    private static string GenerateApiKey()
    {
        using var rng = RandomNumberGenerator.Create();
        var bytes = new byte[KeyLength];
        rng.GetBytes(bytes);
        var result = new StringBuilder(KeyLength);
        foreach (var b in bytes)
        {
            // Each random byte chooses a character by b % 62. For example, byte 200 gives index
            // 14, which is 'O'.
            result.Append(Chars[b % Chars.Length]);
        }

        return result.ToString();
    }
}
