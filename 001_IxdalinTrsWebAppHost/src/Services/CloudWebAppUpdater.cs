using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.CloudUpdate.Generated.Api;
using Mivotra.CloudUpdate.Generated.Model;
using Microsoft.Extensions.Logging;
using Semver;

namespace Ixdalin.Trs.WebApp.Host.Services;

internal class CloudWebAppUpdater : IWebAppUpdater
{
    private readonly ILogger<CloudWebAppUpdater> _logger;
    private readonly IDefaultApi _cloudUpdateApi;
    private const int FileReaderBufferSize = 8192;

    public CloudWebAppUpdater(ILogger<CloudWebAppUpdater> logger, IDefaultApi cloudUpdateApi)
    {
        _logger = logger;
        _cloudUpdateApi = cloudUpdateApi;
    }

    public async Task<WebAppManifest?> UpdateAsync(string webAppName, SemVersion? currentWebAppVersion, SemVersion hostOpenfaceVersion, HostType hostType, string downloadBasePath, bool allowPrereleases, CancellationToken cancellationToken)
    {
        try
        {
            // Create a base download directory if it does not exist already
            if (!Directory.Exists(downloadBasePath))
            {
                Directory.CreateDirectory(downloadBasePath);
            }

            var hostVersion = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            
            _logger.LogInformation("Looking for updates for host {Host} version {HostVersion} with Openface version {OpenfaceVersion} and webapp version {WebAppVersion}", hostType, hostVersion, hostOpenfaceVersion, currentWebAppVersion);
            var (latestCompatibleRelease, latestCompatibleWebappVersion) = await GetLatestCompatibleReleaseVersionAsync(webAppName, currentWebAppVersion, hostOpenfaceVersion, hostType, hostVersion, allowPrereleases).ConfigureAwait(false);
            if (latestCompatibleRelease == null || latestCompatibleWebappVersion == null)
            {
                _logger.LogInformation("No newer release found for host {Host} with Openface version {HostVersion} and webapp version {WebAppVersion}", hostType, hostOpenfaceVersion, currentWebAppVersion);
                return null;
            }
            
            _logger.LogInformation("Found newer release: {LatestCompatibleRelease}", latestCompatibleRelease);
                
            var webAppPath = await DownloadReleaseAsync(webAppName, latestCompatibleRelease, downloadBasePath, cancellationToken).ConfigureAwait(false);
            if (webAppPath == null)
            {
                return null;
            }
                
            _logger.LogInformation("Downloaded new release to {DownloadPath}", webAppPath);
                
            return WebAppManifestHelper.ParseWebAppManifest(webAppPath, "manifest.json");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to update web app");
            return null;
        }
    }

    private async Task<(string? ArtifactFilename, string? WebAppVersion)> GetLatestCompatibleReleaseVersionAsync(string webAppName, SemVersion? currentWebAppVersion, SemVersion currentOpenfaceVersion, HostType hostType, string? hostVersion, bool allowPrereleases)
    {
        var releasesResponse = await _cloudUpdateApi.ListReleasesWebappnameGetAsync(webAppName, currentArtifactVersion: currentWebAppVersion?.ToString(), host: hostType.ToString(), hostVersion: hostVersion).ConfigureAwait(false);
        if (!releasesResponse.TryOk(out var releases) || releases == null)
        {
            _logger.LogWarning("Did not receive a successful response from update API");
            return (null, null);
        }
        
        _logger.LogDebug("Found {ReleaseCount} releases", releases.Count);

        var release = releases
            .Where(r => VersionHelper.IsCompatible(SemVersion.Parse(r.OpenfaceVersion), currentOpenfaceVersion))
            .Where(r => r.SupportedHosts?.Contains(hostType) ?? false)
            .Where(r => allowPrereleases || !SemVersion.Parse(r.WebAppVersion).IsPrerelease)
            .Where(r => SemVersion.Parse(r.WebAppVersion).CompareSortOrderTo(currentWebAppVersion) > 0)
            .OrderByDescending(r => SemVersion.Parse(r.WebAppVersion), SemVersion.SortOrderComparer)
            .FirstOrDefault();
        if (release?.WebAppVersion == null)
        {
            return (null, null);
        }
        
        return (release.ArtifactFilename, release.WebAppVersion);
    }
    
    private async Task<string?> DownloadReleaseAsync(string webAppName, string artifactName, string downloadBasePath, CancellationToken cancellationToken)
    {
        var response = await _cloudUpdateApi.DownloadReleaseWebappnameDownloadArtifactFilenameGetAsync(webAppName, artifactName, cancellationToken).ConfigureAwait(false);
        if (!response.IsOk || response.RawStreamContent == null)
        {
            _logger.LogWarning("Did not receive a successful response from update API");
            return null;
        }

        var eTag = response.Headers.ETag?.Tag;
        if (eTag == null)
        {
            _logger.LogWarning("ETag is required to verify web application consistency");
            response.RawStreamContent.Dispose();
            return null;
        }

        // Remove double quotes from ETag if present
        eTag = eTag.Trim('\"');

        if (eTag.Length != 64)
        {
            _logger.LogWarning("ETag length is invalid. Expected 64 hex characters for SHA256, got {Length} content {Content}.", eTag.Length, eTag);
            response.RawStreamContent.Dispose();
            return null;
        }

        var tempFilePath = Path.Combine(downloadBasePath, Path.GetRandomFileName());
        var appDownloadPath = Path.Combine(downloadBasePath, webAppName);
        
        try
        {
            // Start stream from beginning to calculate a checksum
            using var sha256 = SHA256.Create();
            response.RawStreamContent.Position = 0;

            using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = new byte[FileReaderBufferSize];
                while (await response.RawStreamContent.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false) is > 0 and var bytesRead)
                {
                    await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                    sha256.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                }
                sha256.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            }

            if (sha256.Hash == null)
            {
                _logger.LogWarning("Failed to compute SHA256 hash of downloaded content");
                return null;
            }

            var computedHash = BitConverter.ToString(sha256.Hash).Replace("-", string.Empty);
            
            _logger.LogDebug("SHA256 hash of downloaded content: {Hash}", computedHash);

            if (!eTag.Equals(computedHash, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("Hashes do not match");
                return null;
            }

            if (Directory.Exists(appDownloadPath))
            {
                _logger.LogDebug("Deleting old downloaded web app directory");
                Directory.Delete(appDownloadPath, true);
            }
                
            using var fileStreamForZip = new FileStream(tempFilePath, FileMode.Open);
            using var archive = new ZipArchive(fileStreamForZip);
            archive.ExtractToDirectory(appDownloadPath);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to download release from {DownloadUrl}", response.RequestUri);
            throw;
        }
        finally
        {
            if (response.RawStreamContent != null)
            {
#if NET6_0_OR_GREATER
                await response.RawStreamContent.DisposeAsync().ConfigureAwait(false);
#else
                response.RawStreamContent.Dispose();
#endif
            }
            
            File.Delete(tempFilePath);
        }
        
        _logger.LogDebug("File saved to {AppDownloadPath}", appDownloadPath);

        return appDownloadPath;
    }
}
