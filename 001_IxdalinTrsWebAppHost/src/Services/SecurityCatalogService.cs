/*
 * Keeps the security catalog of each web app: a JSON object that maps every file of the app (path
 * relative to the app folder, '/' separated) to its SHA-256 hash in hex. VerifyCatalog checks the
 * copied app folder against it and remembers it; IsHashValid then checks each served file. An app
 * without a catalog is not restricted.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal sealed class SecurityCatalogService : ISecurityCatalogService
{
    private readonly ConcurrentDictionary<string, Dictionary<string, string>> catalogs = new(StringComparer.OrdinalIgnoreCase);
    private readonly ILogger<SecurityCatalogService> logger;

    public SecurityCatalogService(ILogger<SecurityCatalogService> logger)
    {
        this.logger = logger;
    }

    public bool VerifyCatalog(string webApp, string catalogFilePath, string targetFolder)
    {
        return VerifyCatalog(webApp, File.ReadAllBytes(catalogFilePath), targetFolder);
    }

    public bool VerifyCatalog(string webApp, byte[] catalogFileContent, string targetFolder)
    {
        Dictionary<string, string>? entries;
        try
        {
            entries = JsonSerializer.Deserialize<Dictionary<string, string>>(catalogFileContent);
        }
        catch (JsonException ex)
        {
            logger.LogWarning(ex, "Security catalog of web app {WebApp} cannot be read", webApp);
            return false;
        }

        if (entries is null)
        {
            return false;
        }

        var catalog = entries.ToDictionary(e => Normalize(e.Key), e => e.Value, StringComparer.OrdinalIgnoreCase);
        foreach (var entry in catalog)
        {
            var filePath = Path.Combine(targetFolder, entry.Key);
            if (!File.Exists(filePath) || !HashMatches(filePath, entry.Value))
            {
                logger.LogWarning("File {Path} of web app {WebApp} does not match its catalog", entry.Key, webApp);
                return false;
            }
        }

        catalogs[webApp] = catalog;
        return true;
    }

    public bool IsHashValid(string webApp, string path, string filePath)
    {
        if (!catalogs.TryGetValue(webApp, out var catalog))
        {
            return true;
        }

        return catalog.TryGetValue(Normalize(path), out var hash) && HashMatches(filePath, hash);
    }

    private static string Normalize(string path) => path.Replace('\\', '/').TrimStart('/');

    private static bool HashMatches(string filePath, string expectedHash)
    {
        using var sha256 = SHA256.Create();
        using var stream = File.OpenRead(filePath);
        var hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
        return hash.Equals(expectedHash, StringComparison.OrdinalIgnoreCase);
    }
}
